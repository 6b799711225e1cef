// Stand-in for the MeshSerializer plug-in: reads the project's plain binary mesh format (see the README):
// little-endian int32 vertexCount, int32 indexCount, vertices, normals, uvs, triangle indices; trailing bytes ignored.
using System;
using System.Buffers.Binary;
using UnityEngine;

public static class MeshSerializer
{
    public static Mesh ReadMesh(byte[] bytes)
    {
        if (bytes == null || bytes.Length < 8) return null;
        int vc = I(bytes, 0), ic = I(bytes, 4);
        if (vc < 0 || ic < 0 || 8L + vc * 32L + ic * 4L > bytes.Length) return null;
        int p = 8;
        Func<float> f = () => { float v = BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(p)); p += 4; return v; };
        Vector3[] verts = new Vector3[vc], normals = new Vector3[vc];
        Vector2[] uv = new Vector2[vc];
        int[] tris = new int[ic];
        for (int i = 0; i < vc; i++) verts[i] = new Vector3(f(), f(), f());
        for (int i = 0; i < vc; i++) normals[i] = new Vector3(f(), f(), f());
        for (int i = 0; i < vc; i++) uv[i] = new Vector2(f(), f());
        for (int i = 0; i < ic; i++, p += 4) tris[i] = I(bytes, p);
        Mesh mesh = new Mesh();
        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uv;
        mesh.triangles = tris;
        return mesh;
    }

    static int I(byte[] b, int at) { return BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(at)); }

    public static Mesh ReadMeshFromWWW(WWW download)
    {
        if (download == null || !string.IsNullOrEmpty(download.error)) return null;
        return ReadMesh(download.bytes);
    }
}
