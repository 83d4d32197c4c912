using UnityEngine;

namespace RENMETIX {
    /// <summary>
    /// Holds transforms in fixed arrays of 1023 matrices, the batch size used for instanced
    /// drawing. Entry n sits in array n / 1023 at slot n % 1023.
    /// </summary>
    public class DrawMeshRenderingContainer {
        /// <summary> If True will allow this container to resize to accommodate all MeshRenders </summary>
        private bool allowResize = false;

        /// <summary> A cache of matrices required for rendering meshrendering </summary>
        private Matrix4x4[][] matrixContainers;

        /// <summary> The amount of entries that exist within this container </summary>
        private int existingEntries = 0;

        /// <summary> The highest container index that container data is inside </summary>
        private int highestUsedContainer = -1;

        /// <summary> Constructor </summary>
        /// <param name="initialContainerCount"> The initial amount of containers this container should have, these are for the rendering arrays ( Batches of 1023 default ) </param>
        public DrawMeshRenderingContainer(int initialContainerCount, bool allowResize) {
            // Allocate the initial space we need to cache our data
            this.matrixContainers = new Matrix4x4[initialContainerCount][];

            // Allocate rendering arrays we expect to need
            for (int i = 0; i < initialContainerCount; i++)
                this.matrixContainers[i] = new Matrix4x4[1023];

            this.allowResize = allowResize;
        }

        /// <summary> Adds a Matrix4x4 to this container for rendering </summary>
        /// <param name="m"> The matrix you want to add </param>
        public void addMatrix(Matrix4x4 m) {
            // Dynamic resizing, disabled by default
            if (this.existingEntries >= this.matrixContainers.Length * 1023) {
                // If we can resize, create a new larger array and update all pointers
                // By default we do not allow resizing we just want to throw an error and cap the data.
                if (allowResize) {
                    // Growth is one array at a time; the existing arrays are kept by reference, so
                    // their matrices are not copied.
                    Matrix4x4[][] newContainers = new Matrix4x4[this.matrixContainers.Length + 1][];
                    for (int j = 0; j < this.matrixContainers.Length; j++)
                        newContainers[j] = this.matrixContainers[j];

                    // Allocate a new container for this data.
                    newContainers[this.matrixContainers.Length] = new Matrix4x4[1023];

                    // Assign the new containers to our current one
                    this.matrixContainers = newContainers;
                }
                // Otherwise error and return
                else {
                    // When resizing is off, the matrix is dropped and the count stays unchanged.
                    Dbg.LogError("DrawMeshRenderingContainer.addMatrix: maximum entries " + (matrixContainers.Length * 1023) + " reached.");
                    return;
                }
            }

            int containerArrayIdx = this.existingEntries / 1023;
            int idx = this.existingEntries % 1023;

            // Add the matrix to this container for rendering
            matrixContainers[containerArrayIdx][idx] = m;

            // Increment our existing entries
            this.existingEntries++;

            // Make sure we keep track of our largest used container
            this.highestUsedContainer = Mathf.Max(this.highestUsedContainer, containerArrayIdx);
        }

        /// <summary> Resets this container back to 0 so it can be reused. </summary>
        public void reset() {
            // We don't bother clearing out our data as it will be overwritten anyway.
            // This resets our count back to 0, which allows us to add new mesh entries.
            this.existingEntries = 0;

            // Set our highest used back to -1
            this.highestUsedContainer = -1;
        }

        /// <summary> Gets an array of Matrix4x4's for rendering by index </summary>
        /// <param name="arrayIdx">The index of the render container (Starts at 0), divide the meshRenderId by the batch size (1023) to get the index</param>
        public Matrix4x4[] getRenderingContainer(int arrayIdx) {
            return this.matrixContainers[arrayIdx];
        }

        /// <summary>
        /// Returns -1 when the container is empty, so loops up to and including this index run zero
        /// times.
        /// </summary>
        public int getHighestUsedContainerIdx() {
            return this.highestUsedContainer;
        }

        /// <summary> Returns the amount of meshes in the specified array index </summary>
        /// <param name="arrayIdx"> The index of the container array to query </param>
        public int getItemCountPerArray(int arrayIdx) {
            // All of our containers except for the last one are going to be filled to completion before a new container is added.
            // This means we don't need to check the whole array for how many meshes it has, just the last one in the chain may be partially filled.
            if (arrayIdx < this.highestUsedContainer)
                return 1023;
            else if (arrayIdx == this.highestUsedContainer)
                return this.existingEntries - arrayIdx * 1023;
            else
                return 0;
        }
    }
}
