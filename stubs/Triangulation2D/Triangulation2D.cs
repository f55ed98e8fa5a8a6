// Stand-in for the Triangulation2D library (mattatz.Triangulation2DSystem), with only the members
// that src/CreateAreaTriangulation.cs and src/CreateAreaTriangulationVoronoi.cs call, written from
// those callers. A working replacement: the triangulation hands on to NetTopologySuite's
// constrained Delaunay triangulator (no refinement, so the angle and threshold go unused).
using System.Collections.Generic;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Triangulate.Polygon;
using UnityEngine;

namespace mattatz.Triangulation2DSystem
{
    public static class Utils2D
    {
        /// <summary>
        /// Drops each point closer than threshold to the previous kept point, and a last point
        /// closer than threshold to the first (the closing point that repeats it).
        /// </summary>
        public static List<Vector2> Constrain(List<Vector2> points, float threshold)
        {
            var kept = new List<Vector2>();
            foreach (Vector2 point in points)
            {
                if (kept.Count == 0 || Vector2.Distance(kept[kept.Count - 1], point) >= threshold)
                {
                    kept.Add(point);
                }
            }
            if (kept.Count > 1 && Vector2.Distance(kept[kept.Count - 1], kept[0]) < threshold)
            {
                kept.RemoveAt(kept.Count - 1);
            }
            return kept;
        }
    }

    public class Polygon2D
    {
        public Vector2[] Vertices { get; private set; }

        /// <summary>An outline from its points in order, not closed.</summary>
        public static Polygon2D Contour(Vector2[] points)
        {
            return new Polygon2D { Vertices = points };
        }
    }

    public class Triangle2D
    {
    }

    public class Triangulation2D
    {
        private readonly Mesh _mesh;

        public Triangle2D[] Triangles { get; private set; }

        public Triangulation2D(Polygon2D polygon, float angle, float threshold)
        {
            Vector2[] points = polygon.Vertices;
            var ring = new Coordinate[points.Length + 1];
            for (int i = 0; i < points.Length; i++)
            {
                ring[i] = new Coordinate(points[i].x, points[i].y);
            }
            ring[points.Length] = ring[0];
            _mesh = PolygonTriangulator.Triangulate(ring);
            Triangles = new Triangle2D[_mesh.triangles.Length / 3];
            for (int i = 0; i < Triangles.Length; i++)
            {
                Triangles[i] = new Triangle2D();
            }
        }

        /// <summary>The mesh of the triangles, its vertices at (x, y, 0).</summary>
        public Mesh Build()
        {
            return _mesh;
        }
    }

    /// <summary>
    /// The triangulation that this stand-in and the CGALDotNet one share.
    /// </summary>
    internal static class PolygonTriangulator
    {
        /// <summary>
        /// A mesh of the closed ring's triangles at (x, y, 0), a self-intersecting outline as the
        /// area it encloses; empty below three corners. The triangles are clockwise in x, y, so
        /// they face up once y becomes world z.
        /// </summary>
        internal static Mesh Triangulate(Coordinate[] ring)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            if (ring.Length > 3)
            {
                Geometry shape = GeometryFixer.Fix(new GeometryFactory().CreatePolygon(ring));
                Geometry result = shape.IsEmpty ? GeometryCollection.Empty : ConstrainedDelaunayTriangulator.Triangulate(shape);
                var index = new Dictionary<Coordinate, int>();
                for (int i = 0; i < result.NumGeometries; i++)
                {
                    Coordinate[] corners = result.GetGeometryN(i).Coordinates;
                    int first = triangles.Count;
                    for (int j = 0; j < 3; j++)
                    {
                        if (!index.TryGetValue(corners[j], out int vertex))
                        {
                            vertex = index[corners[j]] = vertices.Count;
                            vertices.Add(new Vector3((float)corners[j].X, (float)corners[j].Y, 0f));
                        }
                        triangles.Add(vertex);
                    }
                    if (Orientation.IsCCW(corners))
                    {
                        (triangles[first + 1], triangles[first + 2]) = (triangles[first + 2], triangles[first + 1]);
                    }
                }
            }
            var mesh = new Mesh();
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
