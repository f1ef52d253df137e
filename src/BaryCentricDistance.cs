/*
 * Finds the point on a mesh nearest to a world-space point by testing every triangle in the mesh's
 * local space and keeping the smallest squared distance. GetClosestTriangleAndPoint drives the
 * loop, GetTriangleInfoForPoint builds each triangle's candidate, and
 * FindClosestPointOnTriangleAsBarycentricWeights gives the weights that place that candidate on
 * the triangle.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BaryCentricDistance {
    public Transform tr;
    int[] triangles;
    Vector3[] vertices;


    public BaryCentricDistance(MeshFilter meshfilter) {
        tr = meshfilter.transform;
        triangles = meshfilter.sharedMesh.triangles;
        vertices = meshfilter.sharedMesh.vertices;
    }

    /// <summary>
    /// normal is the unnormalized cross product, so its length is twice the triangle's area;
    /// totalNormal stays zero unless the facing test in GetClosestTriangleAndPoint passes.
    /// </summary>
    public struct Result {
        public float distanceSquared;
        public int triangle;
        public Vector3 closestPoint;
        public Vector3 normal;
        public Vector3 totalNormal;
    }

    public Result GetClosestTriangleAndPoint (Vector3 point) {
        // Working in local space means vertices need no transform; results are mapped back to
        // world space after the loop.
        point = tr.InverseTransformPoint(point);
        var closestDistance = Mathf.Infinity;
        var result = new Result();

        var totalNormal = Vector3.zero;
        var sameTriangleLength = 0f;
        var totalLength = 0f;
        var tol = 0.01f;
        int count = triangles.Length / 3;
        for (int triangle = 0; triangle < count; triangle++) {
            var distInfo = GetTriangleInfoForPoint(point, triangle); 
            var l = distInfo.normal.magnitude;

            // A normal that points against the running sum while the sum is longer adds its length
            // to sameTriangleLength.
            if (Vector3.Dot(totalNormal, distInfo.normal) < -tol && totalNormal.magnitude > distInfo.normal.magnitude)
                sameTriangleLength += l;

            totalNormal += distInfo.normal;

            totalLength += l;

            if (closestDistance > distInfo.distanceSquared) {
                closestDistance = distInfo.distanceSquared;
                result = distInfo;
            }
        }

        result.closestPoint = tr.TransformPoint(result.closestPoint);

        result.normal = tr.TransformDirection(result.normal.normalized);
        // Recomputed from world-space points because the local distance ignores the transform's
        // scale.
        result.distanceSquared = (result.closestPoint - tr.TransformPoint(point)).sqrMagnitude;

        // totalNormal is only set when that opposing share is under 10%; an empty mesh gives 0/0,
        // which is NaN, so the test fails.
        if(sameTriangleLength / totalLength < 0.1)
            result.totalNormal = tr.TransformDirection(totalNormal);

        return result;
    }

    Result GetTriangleInfoForPoint (Vector3 point, int triangle) {
        var result = new Result() {
            triangle = triangle,
            distanceSquared = Mathf.Infinity
        };

        if (triangle >= triangles.Length / 3)
            return result;

        var vert0 = vertices[triangles[triangle * 3]];
        var vert1 = vertices[triangles[1 + triangle * 3]];
        var vert2 = vertices[triangles[2 + triangle * 3]];

        result.normal = Vector3.Cross(vert1 - vert0, vert2 - vert0);

        var weights = FindClosestPointOnTriangleAsBarycentricWeights(vert0, vert1, vert2, point);
        var closestPoint = vert0 * weights.x + vert1 * weights.y + vert2 * weights.z;

        result.closestPoint = closestPoint;
        result.distanceSquared = (closestPoint - point).sqrMagnitude;
        // A degenerate triangle can give NaN weights; infinity keeps it from ever winning the
        // minimum test.
        if (float.IsNaN(result.distanceSquared)) {
            result.distanceSquared = Mathf.Infinity;
        }
        return result;
    }

    /// <summary>
    /// Returns weights for a, b, c that sum to 1, testing regions in turn: vertex a, vertex b, edge
    /// ab, vertex c, edge ac, edge bc, interior. Example: a=(0,0,0), b=(1,0,0), c=(0,1,0),
    /// p=(0.5,-1,0) gives d1=0.5, d2=-1, d3=-0.5, d4=-1, vc=-1, so the edge ab case returns
    /// (0.5,0.5,0), the point (0.5,0,0).
    /// </summary>
    public static Vector3 FindClosestPointOnTriangleAsBarycentricWeights (Vector3 a, Vector3 b, Vector3 c, Vector3 p) {
        Vector3 ab = (b - a);
        Vector3 ac = (c - a);
        Vector3 ap = (p - a);

        var d1 = Vector3.Dot(ab, ap);
        var d2 = Vector3.Dot(ac, ap);
        if (d1 <= 0 && d2 <= 0) // if p outside of AB and 
            return new Vector3(1, 0, 0);

        Vector3 bp = p - b;
        var d3 = Vector3.Dot(ab, bp);
        var d4 = Vector3.Dot(ac, bp);
        if (d3 >= 0 && d4 <= d3) // if p outside of BC and 
            return new Vector3(0, 1, 0);

        var vc = d1 * d4 - d3 * d2;
        if (vc <= 0 && d1 >= 0 && d3 <= 0) {
            var v1 = d1 / (d1 - d3);
            return new Vector3(1 - v1, v1, 0); // barycentric coordinates is (1- v), v, 0
        }

        Vector3 cp = p - c;
        var d5 = Vector3.Dot(ab, cp);
        var d6 = Vector3.Dot(ac, cp);
        if (d6 >= 0 && d5 <= d6) // if p outside of CA and 
            return new Vector3(0, 0, 1);

        var vb = d5 * d2 - d1 * d6;
        if (vb <= 0 && d2 >= 0 && d6 <= 0) {
            var v2 = d2 / (d2 - d6);
            return new Vector3(1 - v2, 0, v2);
        }

        var va = d3 * d6 - d5 * d4;
        if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) {
            var v3 = (d4 - d3) / ((d4 - d3) + (d5 - d6));
            return new Vector3(0, 1 - v3, v3);
        }

        // In the interior va, vb, vc are proportional to the weights, so dividing by their sum
        // normalizes them.
        var denom = 1 / (va + vb + vc);
        var v = vb * denom;
        var w = vc * denom;
        return new Vector3(1 - v - w, v, w);
    }
}
