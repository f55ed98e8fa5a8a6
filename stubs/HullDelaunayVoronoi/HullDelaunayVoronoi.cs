// Plain stand-in for HullDelaunayVoronoi, with only the members that
// src/CreateAreaTriangulationVoronoi.cs calls, written from that caller. Not a working replacement:
// it computes no 3D Voronoi diagram and no 3D hull, so Regions stays empty and Simplexs too. The
// types exist so that the tool runs.
using System.Collections.Generic;
using HullDelaunayVoronoi.Primitives;

namespace HullDelaunayVoronoi.Primitives
{
    public class Vertex3
    {
        public float X;
        public float Y;
        public float Z;

        public Vertex3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

namespace HullDelaunayVoronoi.Voronoi
{
    public class VoronoiMesh3
    {
        public List<VoronoiRegion3> Regions { get; } = new List<VoronoiRegion3>();

        /// <summary>Computes nothing: Regions stays empty.</summary>
        public void Generate(IList<Vertex3> input, bool option1, bool option2)
        {
        }
    }

    public class VoronoiRegion3
    {
        public List<VoronoiCell3> Cells { get; } = new List<VoronoiCell3>();
        public List<VoronoiEdge3> Edges { get; } = new List<VoronoiEdge3>();
    }

    public class VoronoiCell3
    {
        public Vertex3 CircumCenter;
    }

    public class VoronoiEdge3
    {
        public VoronoiCell3 From;
        public VoronoiCell3 To;
    }
}

namespace HullDelaunayVoronoi.Hull
{
    public class ConvexHull3
    {
        public List<Simplex3> Simplexs { get; } = new List<Simplex3>();

        /// <summary>Computes nothing: Simplexs stays empty.</summary>
        public void Generate(IList<Vertex3> input, bool option1, bool option2)
        {
        }
    }

    public class Simplex3
    {
        public Vertex3[] Vertices = new Vertex3[3];
        public float[] Normal = new float[3];
        public bool IsNormalFlipped;
    }

    public class ConvexHull2
    {
    }
}
