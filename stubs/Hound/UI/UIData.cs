// Replacement for Hound.UI.UIData: the UI scenes of one UI file, read from <Content>/<name>.xml.
//
// XML shape (XmlSerializer; every attribute optional unless said):
// <UIData Font="msuigothic">                               font asset (else the text list's font)
//   <Scene Name="MainMenu" Cancel="Back" Focus="SinglePlayer" X="0" Y="0">   Name required; Cancel: the button
//                                                           B pushes (type Return); Focus: first focus
//     <Image Name="Bg" Texture="UI/menu" X="0" Y="0" Width="1280" Height="720" SrcX=".." SrcY=".." SrcWidth=".." SrcHeight=".."/>
//     <Button Name="SinglePlayer" Texture="UI/Menu_01" X="480" Y="300" Width="320" Height="48" Text="textkey"
//             PressType="Decide" Link="StageMenu" Up="Back" Down="Free" Enable="true" Focusable="true" Color="255,255,255,255">
//       <Frame Name="Disable" Texture="UI/Menu_01" SrcX="0" SrcY="48" SrcWidth="320" SrcHeight="48" Text="textkey"/>
//     </Button>
//     <Skin Name="Status" Parts="tryconnect" Focusable="false" .../>   a button showing the text of key Parts
//     <Label Name="Txt1" Text="..." Focusable="true"/>   text node (UITextNodeAdapter)
//     <LocalizedLabel Name="Title1" Text="key"/>          UILocalizedTextNodeAdapter (SetText sets the key)
//     <Counter Name="scorecount1" Format="D8" X=".." Y=".."/>   shows the adapter's Value
//     <Cursor Name="MenuCursor" Texture="UI/cursor" Width="320" Height="48"/>   drawn on the focused node
//   </Scene>
// </UIData>
// Nodes may nest (positions are relative to the parent). Text is looked up in the TextList; a text that is
// no key shows as written. PressType: Decide (= Decision, Click, Ok, Press, Enter, Touch), Return (= Cancel),
// Up (fires when A is let go), Disable. Without Up/Down/Left/Right the focus moves in node order (wrapping).
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Hound.Graphics;
using Hound.Text;

namespace Hound.UI
{
    [XmlRoot("UIData")]
    public class UIData : IContentLoaded
    {
        [XmlAttribute("Font")] public string FontName { get; set; }

        [XmlElement("Scene")] public List<SceneNode> SceneList { get; set; } = new List<SceneNode>();

        [XmlIgnore] public Dictionary<string, NodeData> Scenes { get; } = new Dictionary<string, NodeData>();

        [XmlIgnore] public LocalizedTextDictionary TextList { get; set; }

        SpriteFontEx font;

        [XmlIgnore]
        public SpriteFontEx Font
        {
            get { return font ?? (TextList != null ? TextList.Font : null); }
            set { font = value; }
        }

        public void OnLoaded(ContentManager content)
        {
            if (!string.IsNullOrEmpty(FontName))
                font = content.Load<SpriteFontEx>(FontName);
            Scenes.Clear();
            foreach (SceneNode scene in SceneList)
            {
                scene.Link(this, null, content);
                Scenes[scene.Name] = scene;
            }
        }

        public void Dispose()
        {
            // Textures belong to the ContentManager that loaded this data; nothing else to free.
        }
    }
}
