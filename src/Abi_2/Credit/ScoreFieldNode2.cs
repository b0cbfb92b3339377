/*
 * Places one flat textured strip per credit row at evenly spaced depths along the stage field, and
 * draws them in pass 1 of the scene. The constructor builds every row quad up front from the row
 * count and the field length. It creates the text texture only when there is at least one row.
 * Update renders that texture once, behind a flag that Reset clears. Draw hands the texture to the
 * stage draw event and emits each row whose text is non-empty, and Dispose releases the texture
 * and the vertex declaration.
 */
using System;
using Hound.Graphics.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Credit;

namespace Abi_2.Credit
{
    /// <summary>
    /// Scene node of the credit rows. The chart's ScoreList names a text key and a band colour a
    /// row; StringTextureManager draws them into one texture, one 32-pixel row each, and the rows
    /// stand on the tube spread evenly along the field.
    /// </summary>
    public class ScoreFieldNode2 : SceneGraphNode
    {
        /// <summary>
        /// Each row quad spans x from -1 to 1 and is RowWidth / 16 = 0.125 deep along z, so it is a
        /// 16:1 strip.
        /// </summary>
        private const float RowWidth = 2.0f;//帯の幅

        private GraphicsDevice GraphicsDevice;
        private Stage stage;
        private CreditScoreDefinition[] scoreList;
        private StringTextureManager stringTexture;
        private VertexDeclaration vertexDeclaration;
        private VertexPositionTexture[][] rowVertex;
        private bool isDrawString;

        public ScoreFieldNode2(Game game, SceneGraphManager manager, Stage stage)
            : base(manager)
        {
            GraphicsDevice = manager.GraphicsDevice;
            this.stage = stage;
            // A null ScoreList becomes an empty array, so the loops below run zero times and
            // stringTexture stays null, which Update and Draw both check.
            scoreList = stage.EventList.ScoreList ?? new CreditScoreDefinition[0];
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionTexture.VertexElements);

            // Field length along z. For example, 30 segments with a ring interval of 3 gives 90.
            float length = stage.StageData.FieldParameters.LineSegment * stage.StageData.FieldParameters.RingInterval;
            rowVertex = new VertexPositionTexture[scoreList.Length][];
            for (int i = 0; i < scoreList.Length; i++)
            {
                // The rows divide the field into Length + 1 gaps, so none sits at either end. With
                // 3 rows and length 90, z is 22.5, 45 and 67.5.
                float z = length * (i + 1) / (scoreList.Length + 1);
                // Row i samples the i-th equal horizontal slice of the texture. With 4 rows, row 1
                // uses v from 0.25 to 0.5.
                float v0 = (float)i / scoreList.Length;
                float v1 = (float)(i + 1) / scoreList.Length;
                // The vertices are in triangle-strip order, which gives two triangles per quad on
                // the y = -1 plane.
                rowVertex[i] = new VertexPositionTexture[]
                {
                    new VertexPositionTexture(new Vector3(-RowWidth / 2, -1, z), new Vector2(0, v0)),
                    new VertexPositionTexture(new Vector3(RowWidth / 2, -1, z), new Vector2(1, v0)),
                    new VertexPositionTexture(new Vector3(-RowWidth / 2, -1, z + RowWidth / 16), new Vector2(0, v1)),
                    new VertexPositionTexture(new Vector3(RowWidth / 2, -1, z + RowWidth / 16), new Vector2(1, v1)),
                };
            }
            if (scoreList.Length > 0)
            {
                stringTexture = new StringTextureManager(game, scoreList);
            }
        }

        /// <summary>
        /// Draws the rows' text again on the next update.
        /// </summary>
        public void Reset()
        {
            isDrawString = false;
        }

        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {
            // The text texture is drawn outside the scene's draw passes, which use the back buffer.
            if (!isDrawString && stringTexture != null)
            {
                stringTexture.Draw();
                isDrawString = true;
            }
            base.Update(parent, gametime);
        }

        protected override void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            StageDrawEvent stageevent = drawevent as StageDrawEvent;
            // Only pass 1 draws the rows, and only when the event is a StageDrawEvent.
            if (pass == 1 && stringTexture != null && stageevent != null)
            {
                Texture2D texture = stringTexture.GetTexture();
                stageevent.StringTexture = texture;
                stageevent.TextureSize = new Vector2(texture.Width, texture.Height);
                stageevent.StringNum = scoreList.Length;
                drawevent.World = Matrix.Identity;
                // Commits the world matrix and texture values set above before any primitive is
                // drawn.
                drawevent.CommitChanges();
                GraphicsDevice.VertexDeclaration = vertexDeclaration;
                for (int i = 0; i < rowVertex.Length; i++)
                {
                    // Rows with empty text are skipped but keep their slot, because z and v come
                    // from the index and not from the count drawn.
                    if (!String.IsNullOrEmpty(scoreList[i].String))
                    {
                        GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, rowVertex[i], 0, 2);
                    }
                }
            }
            base.Draw(parent, gametime, drawevent, pass);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (stringTexture != null)
                {
                    stringTexture.Dispose();
                    stringTexture = null;
                }
                if (vertexDeclaration != null)
                {
                    vertexDeclaration.Dispose();
                    vertexDeclaration = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
