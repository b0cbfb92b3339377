/*
 * Wraps the base UI manager so its per-frame update can be switched off: Update forwards only
 * while UpdateEnable is true, which it is from construction.
 */
using Microsoft.Xna.Framework;

using Hound.UI;
namespace Abi_2.StageSelect
{
    class UIManagerEX : UIManager
    {
        public bool UpdateEnable { get; set; }
        public UIManagerEX(Game game) : base(game)
        {
            this.UpdateEnable = true;
        }
        public override void Update(GameTime gametime)
        {
            if (UpdateEnable) base.Update(gametime);
        }
    }
}
