using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2_Library.Menu
{
    /// <summary>
    /// Controller select's layout, colours and sounds (content asset "ControllerSelect/Param/Parameters"),
    /// read with XmlSerializer. Src: a source rectangle in the controller select texture; Dst: where it is
    /// drawn.
    /// </summary>
    public class ControllerSelectParameters
    {
        // Cue names (bank set "Common").
        public string SE_Decide;
        public string SE_Cancel;

        public Rectangle ControllerSrc;
        public Vector2[] ControllerDst;
        public Rectangle[] ControllerIdSrc;
        public Vector2 ControllerIdOfs;

        public Color DisconnectPadColor;
        public Color ConnectedPadColor;
        public Color AssignedPadColor;

        public Rectangle ScreenTitleSrc;
        public Vector2 ScreenTitleDst;

        public Rectangle PanelSrc;
        public Vector2[] PanelDst;
        public Rectangle[] PlayerStrSrc;
        public Vector2[] PlayerStrDst;
        public Vector2[] PlayerControllerDst;
    }
}
