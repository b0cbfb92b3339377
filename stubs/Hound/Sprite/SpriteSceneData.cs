// Replacement for Hound's SpriteSceneData: sprite node trees loaded from XML; their textures are loaded after reading.
// XML shape (Content/<name>.xml); every attribute is optional:
//   <SpriteSceneData><NodeList>
//     <Node Name="Root" X="0" Y="0" ScaleX="1" ScaleY="1" Angle="0" Color="255,255,255,255" Visible="true">
//       <Image Name="Titlelogo" Texture="gameui/gauge" SourceX="0" SourceY="0" SourceWidth="64" SourceHeight="64"
//              OriginX="32" OriginY="32" X="640" Y="360"/>       (Source size 0: the whole texture)
//       <Node Name="Blink">
//         <TimeLine Loop="true">                                  (times in ms of the node's own Time)
//           <KeyFrame Time="0"><Command Type="Alpha" Value="255"/></KeyFrame>
//           <KeyFrame Time="500"><Command Type="Alpha" Value="0"/></KeyFrame>
//         </TimeLine>
//         ...children: <Node>/<Image> in any mix...
//   </Node></NodeList></SpriteSceneData>
// Children draw relative to their parent (position, rotation, scale; colours multiply); Angle is in degrees.
// Command types: Position X,Y (offset added to the node's position), Scale X,Y (multiplies), Rotation Value
// (degrees added), Color Color="r,g,b,a" (multiplies), Alpha Value 0-255 (multiplies), Visible Value (0 hides).
// Each type is interpolated linearly between the key frames that carry it; the first holds before, the last after.
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;

namespace Hound.Graphics.Sprite
{
    [XmlRoot("SpriteSceneData")]
    public class SpriteSceneData : IContentLoaded
    {
        readonly List<Node> nodeList = new List<Node>();

        [XmlArray("NodeList")]
        [XmlArrayItem("Node", typeof(Node))]
        [XmlArrayItem("Image", typeof(ImageNode))]
        public List<Node> NodeList
        {
            get { return nodeList; }
        }

        public void OnLoaded(ContentManager content)
        {
            foreach (Node node in nodeList)
                node.Load(content);
        }
    }
}
