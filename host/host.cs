class host { static void Main(string[] args) { } }
