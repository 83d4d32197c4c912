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

    class Holder
    {
        public int[] values;
        public IComparable key;
    }

    class Node
    {
        public int depth;
        public Node parent;
        public Node child;

        public static Node WithChild()
        {
            var node = new Node();
            node.child = new Node { depth = 1, parent = node };
            return node;
        }
    }

    [Fact]
    public void ADifferentNestedFieldIsNamed()
    {
        var a = new Outer();
        var b = new Outer();
        // Equal object graphs pass without throwing.
        new EqualityValidator().ValidateEquality(a, b);

        b.inner.depth = 2;
        var e = Assert.Throws<Exception>(() => new EqualityValidator().ValidateEquality(a, b));
        // The message names the innermost field that differs, not the outer one holding it.
        Assert.Contains("field=depth", e.Message);
    }

    [Fact]
    public void ArraysAndInterfaceFieldsAreComparedByTheirValues()
    {
        var validator = new EqualityValidator();
        // Arrays are compared element by element, and a boxed int behind an interface field is
        // compared by value.
        validator.ValidateEquality(new Holder { values = new[] { 1, 2 }, key = 1 }, new Holder { values = new[] { 1, 2 }, key = 1 });

        var e = Assert.Throws<Exception>(() => validator.ValidateEquality(new Holder { values = new[] { 1, 2 } }, new Holder { values = new[] { 1, 3 } }));
        Assert.Contains("valueB=3", e.Message);
        // A length difference alone is enough to throw.
        Assert.Throws<Exception>(() => validator.ValidateEquality(new Holder { values = new[] { 1 } }, new Holder { values = new[] { 1, 2 } }));
        e = Assert.Throws<Exception>(() => validator.ValidateEquality(new Holder { key = 1 }, new Holder { key = 2 }));
        Assert.Contains("valueB=2", e.Message);
    }

    [Fact]
    public void ABackReferenceIsComparedOnceAndClonedAsABackReference()
    {
        // The child's parent points back at the root; comparison must treat that as already
        // visited instead of recursing forever.
        new EqualityValidator().ValidateEquality(Node.WithChild(), Node.WithChild());

        var clone = (Node)new ObjectCloner().clone(Node.WithChild());
        // The cloner maps the back-reference to the cloned root rather than making another copy.
        Assert.Same(clone, clone.child.parent);
    }
}
