// Stand-in for CGALDotNet, with only the members that src/CreateAreaTriangulationCGAL.cs calls
// (and the namespace that src/CreateTransportNetwork.cs names), written from those callers. A
// working replacement: simplicity, orientation and triangulation hand on to NetTopologySuite.
using System;
using System.Collections.Generic;
using CGALDotNetGeometry.Numerics;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Triangulate.Polygon;
using UnityEngine;

namespace CGALDotNetGeometry.Numerics
{
    public struct Point2d
    {
        public double x;
        public double y;

        public Point2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Point2d operator -(Point2d p)
        {
            return new Point2d(-p.x, -p.y);
        }
    }
}

namespace CGALDotNet
{
    /// <summary>The exact kernel; only a type argument here.</summary>
    public class EEK
    {
    }

    public static class UnityExtensions
    {
        public static Point2d ToCGALPoint2d(this UnityEngine.Vector2 v)
        {
            return new Point2d(v.x, v.y);
        }
    }
}

namespace CGALDotNet.Meshing
{
    public class ConformingTriangulation2<K>
    {
    }
}

namespace CGALDotNet.Polygons
{
    public class Polygon2<K>
    {
        private readonly Point2d[] _points;

        public Polygon2(Point2d[] points)
        {
            _points = (Point2d[])points.Clone();
        }

        /// <summary>No edges cross; fewer than three points are not simple.</summary>
        public bool IsSimple => _points.Length > 2 && Ring().IsSimple;

        public bool IsCounterClockWise => _points.Length > 2 && Orientation.IsCCW(Ring().Coordinates);

        public void Reverse()
        {
            Array.Reverse(_points);
        }

        public void Translate(Point2d offset)
        {
            for (int i = 0; i < _points.Length; i++)
            {
                _points[i] = new Point2d(_points[i].x + offset.x, _points[i].y + offset.y);
            }
        }

        /// <summary>
        /// A new GameObject at position with a MeshFilter holding the polygon's triangulation at
        /// (x, y, 0), a self-intersecting outline as the area it encloses, and a MeshRenderer with
        /// material. The triangles are clockwise in x, y, so they face up once y becomes world z.
        /// </summary>
        public GameObject ToUnityMesh(string name, UnityEngine.Vector3 position, Material material)
        {
            var vertices = new List<UnityEngine.Vector3>();
            var triangles = new List<int>();
            if (_points.Length > 2)
            {
                Geometry shape = GeometryFixer.Fix(new GeometryFactory().CreatePolygon(Ring()));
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
                            vertices.Add(new UnityEngine.Vector3((float)corners[j].X, (float)corners[j].Y, 0f));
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
            var gameObject = new GameObject(name);
            gameObject.transform.position = position;
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            return gameObject;
        }

        private LinearRing Ring()
        {
            var ring = new Coordinate[_points.Length + 1];
            for (int i = 0; i < _points.Length; i++)
            {
                ring[i] = new Coordinate(_points[i].x, _points[i].y);
            }
            ring[_points.Length] = ring[0];
            return new GeometryFactory().CreateLinearRing(ring);
        }
    }
}
