using System;
using RENMETIX;
using Xunit;

public class EqualityTests
{
    class Outer
    {
        public int same = 1;
        public Inner inner = new Inner();
    }

    class Inner
    {
        public long depth;
    }

    [Fact]
    public void ADifferentNestedFieldIsNamed()
    {
        var a = new Outer();
        var b = new Outer();
        new EqualityValidator().ValidateEquality(a, b);

        b.inner.depth = 2;
        var e = Assert.Throws<Exception>(() => new EqualityValidator().ValidateEquality(a, b));
        Assert.Contains("field=depth", e.Message);
    }
}
