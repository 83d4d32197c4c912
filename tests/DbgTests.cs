using System;
using RENMETIX;
using Xunit;

public class DbgTests
{
    [Fact]
    public void AFalseConditionThrowsItsMessage()
    {
        Dbg.ReleaseAssert(true, "holds");
        // A failed release assert throws a plain Exception with the message prefixed "Assert
        // Failed: ".
        var e = Assert.Throws<Exception>(() => Dbg.ReleaseAssert(false, "broken"));
        Assert.Equal("Assert Failed: broken", e.Message);
    }
}
