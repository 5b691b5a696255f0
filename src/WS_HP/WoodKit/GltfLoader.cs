using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;

namespace WS_HP.WoodKit;

/// <summary>
/// Builds a binary glTF model that ships inside the mod as a tree of GameObjects. glTF is
/// right-handed and Unity left-handed, so x is mirrored and triangles are wound the other way.
/// Colors stay as the file holds them (linear); callers shift them to gamma where they need to.
/// </summary>
public static class GltfLoader
{
    /// <summary>Loads the embedded <paramref name="file"/> under <paramref name="parent"/>; returns the model's root.</summary>
    public static GameObject LoadEmbedded(string file, Transform parent)
    {
        using var stream = Schedule2.Res.Open(file) ?? throw new FileNotFoundException("No embedded model " + file);
        var model = ModelRoot.ReadGLB(stream, new ReadSettings());
        var root = new GameObject(Path.GetFileNameWithoutExtension(file));
        root.transform.SetParent(parent, false);
        var materials = new Dictionary<int, UnityEngine.Material>();
        foreach (var node in model.DefaultScene.VisualChildren) Build(node, root.transform, materials);
        return root;
    }

    private static void Build(Node node, Transform parent, Dictionary<int, UnityEngine.Material> materials)
    {
        var go = new GameObject(node.Name ?? "Node");
        go.transform.SetParent(parent, false);
        var local = node.LocalTransform;
        var (t, r, s) = (local.Translation, local.Rotation, local.Scale);
        go.transform.localPosition = new Vector3(-t.X, t.Y, t.Z);
        go.transform.localRotation = new UnityEngine.Quaternion(r.X, -r.Y, -r.Z, r.W);
        go.transform.localScale = new Vector3(s.X, s.Y, s.Z);
        if (node.Mesh != null)
            foreach (var prim in node.Mesh.Primitives) AddPrimitive(go, prim, materials);
        foreach (var child in node.VisualChildren) Build(child, go.transform, materials);
    }

    /// <summary>One child per primitive, each with its own mesh and its glTF material.</summary>
    private static void AddPrimitive(GameObject go, MeshPrimitive prim, Dictionary<int, UnityEngine.Material> materials)
    {
        var part = new GameObject(go.name + "_part");
        part.transform.SetParent(go.transform, false);
        var mesh = new UnityEngine.Mesh
        {
            vertices = prim.GetVertexAccessor("POSITION").AsVector3Array().Select(p => new Vector3(-p.X, p.Y, p.Z)).ToArray(),
            triangles = prim.GetTriangleIndices().SelectMany(f => new[] { f.A, f.C, f.B }).ToArray(),
        };
        part.AddComponent<MeshFilter>().sharedMesh = mesh;
        part.AddComponent<MeshRenderer>().sharedMaterials = new[] { MaterialFor(prim.Material, materials) };
    }

    /// <summary>One Unity material per glTF material, colored by its base color factor.</summary>
    private static UnityEngine.Material MaterialFor(SharpGLTF.Schema2.Material? source, Dictionary<int, UnityEngine.Material> materials)
    {
        var key = source?.LogicalIndex ?? -1;
        if (materials.TryGetValue(key, out var known)) return known;
        var c = source?.FindChannel("BaseColor")?.Parameter ?? System.Numerics.Vector4.One;
        var mat = new UnityEngine.Material(Shader.Find("Universal Render Pipeline/Lit")) { name = source?.Name ?? "Default" };
        mat.color = new Color(c.X, c.Y, c.Z, c.W);
        return materials[key] = mat;
    }
}
