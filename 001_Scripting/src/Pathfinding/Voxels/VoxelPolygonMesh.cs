 /*
  * Plain data for voxel meshing: a mesh of Int3 vertices with an int triangle array, and a contour
  * with a vertex count, two vertex arrays, a region and an area.
  */
 using UnityEngine;
 
namespace Pathfinding.Voxels {
    public struct VoxelMesh {
        public Int3[] verts;
        public int[] tris;
    }
    
    public struct VoxelContour {
        public int nverts;
        public int[] verts;
        public int[] rverts;
        public int reg;
        public int area;
    }
}
