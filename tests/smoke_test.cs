using Xunit;
public class smoke_test
{
    [Fact]
    public void runs() { Assert.Equal(2, 1 + 1); }
}
