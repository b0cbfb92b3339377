/*
 * Pins the camera node to the tunnel's bone chain. On each update it picks a bone matrix from the
 * stage's list using the node's Z position, then multiplies that matrix into the node's absolute
 * transform before the base update runs.
 */
using Hound;
using Hound.Graphics.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Stage;

namespace Abi_2.Stage
{
    public class FieldCamNode : SceneGraphNode
    {
        private Stage stage;
        private FieldCreationParameters paramater;

        //コンストラクタ
        public FieldCamNode(SceneGraphManager manager,Stage stage):base(manager)
        {
            this.stage=stage;
            paramater = stage.StageData.FieldParameters;
        }

        //===更新===
        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {

            if (stage.BoneMatrixList != null)
            {
                //必要なボーンの数
                float n = (paramater.BoneInterval + 1) * paramater.RingInterval;
    
                //初めのボーンリスト
                int num = (int)(base.Position.Z / n);
                if (num < 0)
                {
                    num = 0;
                }

                // One bone spans (BoneInterval + 1) rings spaced RingInterval apart. For example,
                // with BoneInterval 3 and RingInterval 2 the span is 8, so Z = 20 gives index 2. A
                // negative Z was clamped to 0 above.
                AbsoluteTransform *= stage.BoneMatrixList[num];
                    
            }
            base.Update(parent, gametime);
        }
    }
}
