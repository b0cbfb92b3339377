/*
 * Renders a white triangle-mesh sphere into an offscreen RenderSurface and exposes the result as a
 * texture. The constructor fixes the tessellation at 50 × 50 bands, the surface at 1024 × 1024 and
 * the radius at 2500. LoadContent then creates the surface at that size, loads the SphereMap
 * effect and builds the vertex list, so it must run before Draw or GetTexture. Draw sets a fixed
 * camera, clears the surface to black and draws every triangle into it.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

using Abi_2.Effects;
using Hound.Utility;

using Abi_2_Library.Graphics;

namespace Abi_2.Visualizer.Gear.Objects
{
    class SphereMap : IDisposable
    {
        /// <summary>
        /// Width and Height set the surface size only at the moment LoadContent runs; changing them
        /// later only alters the aspect ratio Draw passes to the projection.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        Game game;

        VertexPositionColor[] vertices;
        int cntW;
        int cntH;
        Effect effSphereMap;
        Vector3 scale;

        CustomSimplePrimitive<VertexPositionColor> smpPrim;

        RenderSurface rsWorldPos;
        public Texture2D GetTexture()
        {
            // rsWorldPos is created in LoadContent, so this call needs LoadContent to have run
            // first.
            return rsWorldPos.GetTexture();
        }
        
        public SphereMap(Game game)
        {
            this.game = game;

            cntW = 50;
            cntH = 50;


            Width = 1024;
            Height = 1024;
            scale = new Vector3(2500, 2500, 2500);
        }

        public void LoadContent(ContentManager content)
        {
            // The vertex count matches CreateVertices: 4900 triangles, or 14700 vertices, for 50 ×
            // 50 bands.
            smpPrim = new CustomSimplePrimitive<VertexPositionColor>(game, 1, VertexPositionColor.VertexElements, VertexPositionColor.SizeInBytes, (cntW * cntH * 2 - cntW * 2) * 3);

            rsWorldPos = new RenderSurface(game.GraphicsDevice, Width, Height, SurfaceFormat.HalfVector4, DepthFormat.Depth24Stencil8);

            effSphereMap = content.Load<Effect>("Visualizer/Gear/SphereMap");

            CreateVertices();
        }
        public void Dispose()
        {
            effSphereMap.Dispose();
            rsWorldPos.Dispose();
        }

        public void CreateVertices()
        {
            // Each of the cntH rows has cntW cells. The two pole rows give one triangle per cell
            // and every other row gives two, so triangles = cntW·cntH·2 − cntW·2 = 5000 − 100 =
            // 4900.
            vertices = new VertexPositionColor[(cntW * cntH * 2 - cntW * 2) * 3];

            int index = 0;
            for (int y = 0; y < cntH; y++)
            {
                // Rows divide 0 to 180 degrees of latitude. uy and dy are the heights of the row's
                // upper and lower ring, and u_r and d_r are their radius factors. For y = 10 of
                // 50, the upper ring is at 36°, with height cos 36° × 2500 ≈ 2023 and radius
                // factor sin 36° ≈ 0.588.
                float uy = (float)Math.Cos(MathHelper.ToRadians(180 * (y + 0) / (float)cntH)) * scale.Y;
                float dy = (float)Math.Cos(MathHelper.ToRadians(180 * (y + 1) / (float)cntH)) * scale.Y;
                float u_r = (float)Math.Sin(MathHelper.ToRadians(180 * (y + 0) / (float)cntH));
                float d_r = (float)Math.Sin(MathHelper.ToRadians(180 * (y + 1) / (float)cntH));
                for (int x = 0; x < cntW; x++)
                {
                    // Columns divide 0 to 360 degrees of longitude. The values starting with v
                    // belong to the cell's edge at angle x, and ox, oz, px and pz to its edge at x
                    // + 1, on the upper or lower ring.
                    float vux = (float)Math.Cos(MathHelper.ToRadians(360 * (x + 0) / (float)cntW)) * u_r * scale.X;
                    float ox = (float)Math.Cos(MathHelper.ToRadians(360 * (x + 1) / (float)cntW)) * u_r * scale.X;
                    float vuz = (float)Math.Sin(MathHelper.ToRadians(360 * (x + 0) / (float)cntW)) * u_r * scale.Z;
                    float oz = (float)Math.Sin(MathHelper.ToRadians(360 * (x + 1) / (float)cntW)) * u_r * scale.Z;
                    float vdx = (float)Math.Cos(MathHelper.ToRadians(360 * (x + 0) / (float)cntW)) * d_r * scale.X;
                    float px = (float)Math.Cos(MathHelper.ToRadians(360 * (x + 1) / (float)cntW)) * d_r * scale.X;
                    float vdz = (float)Math.Sin(MathHelper.ToRadians(360 * (x + 0) / (float)cntW)) * d_r * scale.Z;
                    float pz = (float)Math.Sin(MathHelper.ToRadians(360 * (x + 1) / (float)cntW)) * d_r * scale.Z;

                    // 北極
                    if (y == 0)
                    {
                        // In the top row u_r is sin 0 = 0, so the upper ring collapses onto the
                        // pole and a single triangle per cell covers it.
                        vertices[index + 0] = new VertexPositionColor(new Vector3(ox, uy, oz), Color.White);
                        vertices[index + 1] = new VertexPositionColor(new Vector3(vdx, dy, vdz), Color.White);
                        vertices[index + 2] = new VertexPositionColor(new Vector3(px, dy, pz), Color.White);
                        index += 3;
                    }
                    // 南極
                    else if (y == cntH - 1)
                    {
                        // In the bottom row the lower ring sits at 180°, where d_r shrinks toward
                        // zero and px, pz land near the pole, so again one triangle per cell
                        // closes the sphere.
                        vertices[index + 0] = new VertexPositionColor(new Vector3(ox, uy, oz), Color.White);
                        vertices[index + 1] = new VertexPositionColor(new Vector3(vux, dy, vuz), Color.White);
                        vertices[index + 2] = new VertexPositionColor(new Vector3(px, dy, pz), Color.White);
                        index += 3;
                    }
                    // 北極と南極以外
                    else
                    {
                        // Interior cells are split into two triangles that share the upper-right
                        // and lower-left corners.
                        vertices[index + 0] = new VertexPositionColor(new Vector3(ox, uy, oz), Color.White);
                        vertices[index + 1] = new VertexPositionColor(new Vector3(vdx, dy, vdz), Color.White);
                        vertices[index + 2] = new VertexPositionColor(new Vector3(px, dy, pz), Color.White);
                        vertices[index + 3] = new VertexPositionColor(new Vector3(ox, uy, oz), Color.White);
                        vertices[index + 4] = new VertexPositionColor(new Vector3(vux, uy, vuz), Color.White);
                        vertices[index + 5] = new VertexPositionColor(new Vector3(vdx, dy, vdz), Color.White);
                        index += 3 * 2;
                    }
                }
            }
        }

        public void Draw()
        {
            // シェーダと行列の初期化
            effSphereMap.Parameters["World"].SetValue(Matrix.Identity);
            // The camera sits at z = 6000 looking at the origin, with a 30° field of view and clip
            // planes from 1 to 10000, so the radius-2500 sphere lies inside the view depth.
            effSphereMap.Parameters["View"].SetValue(Matrix.CreateLookAt(new Vector3(0, 0, 6000), Vector3.Zero, new Vector3(0, 1, 0)));
            effSphereMap.Parameters["Projection"].SetValue(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(30), Width / (float)Height, 1, 10000));

            rsWorldPos.Begin();
            game.GraphicsDevice.Clear(Color.Black);
            // vertices.Length / 3 is the triangle count, which is 4900 with the default bands.
            smpPrim.DrawUserPrimitives(effSphereMap, effSphereMap.Techniques["SphereMap"], PrimitiveType.TriangleList, vertices, vertices.Length / 3);
            rsWorldPos.End();
        }
    }
}
