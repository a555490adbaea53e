class server { static void Main(string[] args) { } }
