using System;
using RENMETIX.Profiling;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace RENMETIX {
    /// <summary> A shader constant buffer wrapping ComputeBuffer, you can bind it directly to any material, property block or compute shader for rendering without copying data between the CPU and GPU </summary>
    public sealed class ShaderConstantBuffer<T> where T : struct {
        /// <summary> The shader data id assigned to this buffer, no name string lookup required </summary>
        private int nameId;

        /// <summary> Array to allow us to pass single values into the underlying unity API </summary>
        private T[] dataArray;

        /// <summary> The constant compute buffer we will be using to bind the rendering data </summary>
        private ComputeBuffer computeBuffer;

        /// <summary> Profiler markers we need for this class to track buffer uploads via the profiler </summary>
        private class Markers {
            public static readonly ProfilerMarker uploadBuffer = new ProfilerMarker("uploadBuffer");
        }

        /// <summary> Shader constant buffer constructor </summary>
        /// <param name="name"> The name of the constant buffer value set in the shader </param>
        public ShaderConstantBuffer(string name) {
            // The buffer holds one element whose stride is the unmanaged size of T, so T must
            // match the shader's constant buffer layout.
            this.computeBuffer = new ComputeBuffer(1, UnsafeUtility.SizeOf<T>(), ComputeBufferType.Constant, ComputeBufferMode.Immutable);
            this.computeBuffer.name = name;
            this.nameId = Shader.PropertyToID(name);
            // A one-element array is reused on every upload so SetData does not allocate.
            this.dataArray = new T[1];
        }

        /// <summary> Clean up resources </summary>
        public void Cleanup() {
            // The buffer is released and set to null, so any later SetData or Bind call throws.
            this.computeBuffer.Release();
            this.computeBuffer = null;
            this.dataArray = null;
        }

        /// <summary> Sets data in the constant buffer and uploads it to the GPU </summary>
        /// <param name="data"> The object you want to pass to the GPU </param>
        public void SetData(T data) {
            this.dataArray[0] = data;
            using (Markers.uploadBuffer.Auto()) {
                this.computeBuffer.SetData(this.dataArray);
            }
        }

        public static implicit operator ComputeBuffer(ShaderConstantBuffer<T> scb) {
            return scb.computeBuffer;
        }

        /// <summary> Binds this constant buffer to the specified material </summary>
        public void BindToMaterial(Material material) {
            // Binds the whole buffer: offset 0 and size equal to the stride of the single element.
            material.SetConstantBuffer(this.nameId, this.computeBuffer, 0, this.computeBuffer.stride);
        }

        /// <summary> Binds this constant buffer to the specified property block </summary>
        public void BindToPropertyBlock(MaterialPropertyBlock propertyBlock) {
            propertyBlock.SetConstantBuffer(this.nameId, this.computeBuffer, 0, this.computeBuffer.stride);
        }

        /// <summary> Binds this constant buffer to the specified compute shader </summary>
        public void BindToComputeShader(ComputeShader shader) {
            shader.SetConstantBuffer(this.nameId, this.computeBuffer, 0, this.computeBuffer.stride);
        }
    }
}
