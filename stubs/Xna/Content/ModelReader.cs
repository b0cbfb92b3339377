// Stand-in for the XNA 3.1 model content reader: builds a Model from an XML description.
//
// Shape of <root>/<name>.xml (attributes in [] are optional):
//
//   <Model>
//     <Bone Name="Root" Parent="-1" [Transform="m11 m12 m13 m14 m21 ... m44"] />   identity when left out
//     <Bone Name="Plate" Parent="0" />          Parent: index of an earlier Bone (in file order), -1 for a root
//     <Mesh Name="plate" Bone="1">              Bone: index of the mesh's parent bone
//       <Part Effect="BasicEffect" PrimitiveCount="2" NumVertices="4"
//             [StartIndex="0"] [BaseVertex="0"] [StreamOffset="0"] [VertexStride="32"] />
//       [<Tag Type="...">...</Tag>]             the mesh's Tag, same form as the model's
//     </Mesh>
//     <Tag Type="Abi_2_Library.Graphics.AnimationData, Abi_2_Library">
//       <AnimationData>...</AnimationData>      one element: the object as XmlSerializer writes it
//     </Tag>
//   </Model>
//
// Effect="BasicEffect" gives the part a BasicEffect; any other name gives a blank Effect of that name.
// A part may hold a <Tag> too. Type is an assembly-qualified type name (generic ones included, e.g.
// "System.Collections.Generic.List`1[[Abi_2_Library.Graphics.SkinAttachData, Abi_2_Library]]").
// Vertex data is not described: each part uses the VertexPositionNormalTexture layout and the mesh's
// buffers are blank ones of the size its parts need.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    internal static class ModelReader
    {
        internal static Model Read(ContentManager content, string path)
        {
            try
            {
                return Build(content.GraphicsDevice, XDocument.Load(path).Root);
            }
            catch (ContentLoadException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ContentLoadException("Cannot read model " + path + ": " + e.Message, e);
            }
        }

        static Model Build(GraphicsDevice device, XElement root)
        {
            List<ModelBone> bones = new List<ModelBone>();
            foreach (XElement e in root.Elements("Bone"))
            {
                ModelBone bone = new ModelBone((string)e.Attribute("Name"), bones.Count, ReadMatrix((string)e.Attribute("Transform")));
                int parent = Int(e, "Parent", -1);
                if (parent >= bones.Count)
                    throw new ContentLoadException("bone " + bone.Name + " names a parent that does not come before it");
                if (parent >= 0)
                {
                    bone.Parent = bones[parent];
                    bones[parent].ChildList.Add(bone);
                }
                bones.Add(bone);
            }

            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (XElement e in root.Elements("Mesh"))
            {
                List<ModelMeshPart> parts = new List<ModelMeshPart>();
                int vertexBytes = 0, indexCount = 0;
                foreach (XElement p in e.Elements("Part"))
                {
                    ModelMeshPart part = new ModelMeshPart
                    {
                        PrimitiveCount = Int(p, "PrimitiveCount", 0),
                        NumVertices = Int(p, "NumVertices", 0),
                        StartIndex = Int(p, "StartIndex", 0),
                        BaseVertex = Int(p, "BaseVertex", 0),
                        StreamOffset = Int(p, "StreamOffset", 0),
                        VertexStride = Int(p, "VertexStride", VertexPositionNormalTexture.SizeInBytes),
                        VertexDeclaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements),
                        Tag = ReadTag(p.Element("Tag"))
                    };
                    string effect = (string)p.Attribute("Effect") ?? "BasicEffect";
                    part.Effect = effect == "BasicEffect" ? new BasicEffect(device) : new Effect(device, effect);
                    vertexBytes = Math.Max(vertexBytes, part.StreamOffset + (part.BaseVertex + part.NumVertices) * part.VertexStride);
                    indexCount = Math.Max(indexCount, part.StartIndex + 3 * part.PrimitiveCount);
                    parts.Add(part);
                }
                int boneIndex = Int(e, "Bone", 0);
                ModelBone parentBone = boneIndex >= 0 && boneIndex < bones.Count ? bones[boneIndex] : null;
                ModelMesh mesh = new ModelMesh((string)e.Attribute("Name"), parentBone, parts,
                    new VertexBuffer(device, vertexBytes, BufferUsage.WriteOnly),
                    new IndexBuffer(device, indexCount * 2, BufferUsage.WriteOnly, IndexElementSize.SixteenBits));
                mesh.Tag = ReadTag(e.Element("Tag"));
                meshes.Add(mesh);
            }

            Model model = new Model(new ModelBoneCollection(bones), new ModelMeshCollection(meshes));
            model.Tag = ReadTag(root.Element("Tag"));
            return model;
        }

        static int Int(XElement e, string name, int otherwise)
        {
            string text = (string)e.Attribute(name);
            return text == null ? otherwise : int.Parse(text, CultureInfo.InvariantCulture);
        }

        static Matrix ReadMatrix(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Matrix.Identity;
            float[] m = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (m.Length != 16)
                throw new ContentLoadException("a Transform needs 16 numbers");
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }

        static object ReadTag(XElement tag)
        {
            if (tag == null)
                return null;
            string typeName = (string)tag.Attribute("Type");
            Type type = Type.GetType(typeName, false);
            if (type == null)
                throw new ContentLoadException("Tag type not found: " + typeName);
            XElement content = tag.Elements().FirstOrDefault();
            if (content == null)
                return null;
            using (var reader = content.CreateReader())
                return new XmlSerializer(type).Deserialize(reader);
        }
    }
}
