using RENMETIX;
using UnityEngine;
using Xunit;

[Collection("Static state")]
public class RenderingTests
{
    static void Add(DrawMeshRenderingContainer container, int count)
    {
        for (int i = 0; i < count; i++)
        {
            container.addMatrix(new Matrix4x4 { m00 = i });
        }
    }

    [Fact]
    public void MatricesFillArraysOf1023AndDropOrGrowPastCapacity()
    {
        // Two arrays of 1023 matrices each, with growth off.
        var container = new DrawMeshRenderingContainer(2, false);
        // 1028 matrices fill the first array and put 5 in the second.
        Add(container, 1023 + 5);
        Assert.Equal(1, container.getHighestUsedContainerIdx());
        Assert.Equal((1023, 5), (container.getItemCountPerArray(0), container.getItemCountPerArray(1)));
        // Entry 1 of the second array is the 1025th matrix, so m00 is 1024.
        Assert.Equal(1024, container.getRenderingContainer(1)[1].m00);

        // 1018 more bring the second array to 1023; the one after that exceeds 2 × 1023 = 2046 and
        // is dropped with a console message.
        Assert.Contains("maximum entries 2046 reached", StaticState.ConsoleOf(() => Add(container, 1018 + 1)));
        Assert.Equal(1023, container.getItemCountPerArray(1));

        container.reset();
        // After reset no array is in use, shown as -1.
        Assert.Equal(-1, container.getHighestUsedContainerIdx());
        Assert.Equal(0, container.getItemCountPerArray(0));

        // With growth on, a full container adds an array instead of dropping.
        var growing = new DrawMeshRenderingContainer(1, true);
        Add(growing, 1023 + 1);
        Assert.Equal(1, growing.getHighestUsedContainerIdx());
        Assert.Equal(1, growing.getItemCountPerArray(1));
    }

    struct Constants
    {
        public float a, b, c;
        public int d;
    }

    [Fact]
    public void AConstantBufferHasTheSizeOfItsDataAsStride()
    {
        ComputeBuffer buffer = new ShaderConstantBuffer<Constants>("Constants");
        // The stride is the struct size: three floats and an int, 4 × 4 = 16 bytes.
        Assert.Equal(16, buffer.stride);
    }
}
