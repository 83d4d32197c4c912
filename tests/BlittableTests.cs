using RENMETIX;
using Xunit;

public class BlittableTests
{
    struct Outer
    {
        public int number;
        public Inner inner;
    }

    struct Inner
    {
        public bool flag;
    }

    struct Packed
    {
        /// <summary>
        /// Bool1 stands in for bool so the struct stays blittable.
        /// </summary>
        public Bool1 flag;
        public float number;
        public long other;
    }

    [Fact]
    public void ABoolIsRefusedWithItsPathAndBool1Stands()
    {
        // A plain bool anywhere in the field tree is refused, and the error names the path down to
        // it, here Outer.Inner.Boolean.
        Assert.False(BlittableUtility.IsBlittable(typeof(Outer), out string error));
        Assert.StartsWith("Outer.Inner.Boolean is not blittable.", error);
        Assert.True(BlittableUtility.IsBlittable(typeof(Packed), out _));

        Bool1 set = true;
        Assert.True(set);
        Assert.False(new Bool1(false));
    }
}
