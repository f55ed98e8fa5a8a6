// Stand-in for CGALDotNet, with only the members that src/CreateAreaTriangulationCGAL.cs calls
// (and the namespace that src/CreateTransportNetwork.cs names), written from those callers. A
// working replacement: simplicity, orientation and triangulation hand on to NetTopologySuite
// (the triangulation through the Triangulation2D stand-in's PolygonTriangulator).
using System;
using CGALDotNetGeometry.Numerics;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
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
        public bool IsSimple => _points.Length > 2 && new GeometryFactory().CreateLinearRing(Ring()).IsSimple;

        public bool IsCounterClockWise => _points.Length > 2 && Orientation.IsCCW(Ring());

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
        /// (x, y, 0) (shared with the Triangulation2D stand-in) and a MeshRenderer with material.
        /// </summary>
        public GameObject ToUnityMesh(string name, UnityEngine.Vector3 position, Material material)
        {
            Mesh mesh = mattatz.Triangulation2DSystem.PolygonTriangulator.Triangulate(Ring());
            var gameObject = new GameObject(name);
            gameObject.transform.position = position;
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            return gameObject;
        }

        private Coordinate[] Ring()
        {
            var ring = new Coordinate[_points.Length + 1];
            for (int i = 0; i < _points.Length; i++)
            {
                ring[i] = new Coordinate(_points[i].x, _points[i].y);
            }
            ring[_points.Length] = ring[0];
            return ring;
        }
    }
}
