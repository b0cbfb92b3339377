/*
 * Moves this scene graph node along the stage route by multiplying its absolute transform by the
 * bone matrix that its Z position selects, then lets the base update run.
 */
using Abi_2.PlayGame;
using Hound.Graphics;
using Hound.Graphics.SceneGraph;
using Hound.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Abi_2.Credit
{
	public class FieldCamNode : SceneGraphNode
	{
		Stage stage;

		Abi_2_Library.Stage.FieldCreationParameters paramater;

		public FieldCamNode( SceneGraphManager manager, Stage stage )
			: base( manager )
		{
			this.stage = stage;
			this.paramater = stage.StageData.FieldParameters;
		}

		protected override void Update( SceneGraphNode parent, GameTime gametime )
		{
			//ルート上のボーン行列に合わせて移動する
			if ( stage.BoneMatrixList != null )
			{
				// Z distance covered by one bone: with BoneInterval 3 and RingInterval 2 this is
				// 8, so Z 20 selects bone 2, and any Z that gives a negative index is clamped to
				// bone 0.
				float interval = ( paramater.BoneInterval + 1 ) * paramater.RingInterval;

				int target = (int)( Position.Z / interval );
				if ( target < 0 )
					target = 0;


				this.AbsoluteTransform = this.AbsoluteTransform * stage.BoneMatrixList[target];
			}

			base.Update( parent, gametime );
		}

	}
}
