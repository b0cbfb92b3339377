/*
 * Tracks the fade state of one hexagon cell. Three outline edges (UP, LU, LD) and the filled
 * hexagon each have an alpha in 0..1 that Update moves by a per-call step. StartOutline and
 * EndOutline set the steps for an edge, and StartPrimitive starts the fill fading in. Update
 * applies all steps once per call and reports whether anything reached full alpha. Initialize
 * clears the outline alphas and steps and sets every state back to NONE.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// ヘキサゴン。
    /// </summary>
    public class Hexagon
    {
        public enum OUTLINESTATE
        {
            OUTLINESTATE_NONE = 0,
            OUTLINESTATE_READY,
            OUTLINESTATE_RUNNING,
            OUTLINESTATE_STAY,
            OUTLINESTATE_END,
        }

        public enum OUTLINE
        {
            OUTLINE_UP=0,
            OUTLINE_LU,
            OUTLINE_LD,
            OUTLINE_MAX,
        }

        public enum PRIMITIVESTATE
        {
            PRIMITIVESTATE_NONE = 0,
            PRIMITIVESTATE_RUNNING,
            PRIMITIVESTATE_END,
        }

        /// <summary>
        /// Outline steps per edge, kept in two rows that Update adds together; StartOutline and
        /// EndOutline choose row 0 or row 1 by their my flag.
        /// </summary>
        private float[,] addOutlineAlpha;
        private float addPrimitiveAlpha;

        public Random Random;

        // 輪郭
        public float[] OutlineAlpha;
        public OUTLINESTATE[] OutlineState { get; set; }

        // 六角形
        public float PrimitiveAlpha;
        public PRIMITIVESTATE PrimitiveState { get; set; }

        public Hexagon()
        {
            this.OutlineAlpha = new float[(int)OUTLINE.OUTLINE_MAX];
            this.addOutlineAlpha = new float[2, (int)OUTLINE.OUTLINE_MAX];
            this.OutlineState = new OUTLINESTATE[(int)OUTLINE.OUTLINE_MAX];
        }

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        public void Initialize()
        {
            for (int i = 0; i < (int)OUTLINE.OUTLINE_MAX; i++)
            {
                this.OutlineAlpha[i] = 0;
                this.addOutlineAlpha[0, i]
                    = this.addOutlineAlpha[1, i]
                    = 0;
            }

            this.PrimitiveState = PRIMITIVESTATE.PRIMITIVESTATE_NONE;

            for (int i = 0; i < this.OutlineState.Length; i++)
                this.OutlineState[i] = OUTLINESTATE.OUTLINESTATE_NONE;
        }

        /// <summary>
        /// 更新を行います。
        /// </summary>
        /// <returns>曲名表示継続中の場合は、true を返します。</returns>
        public bool Update()
        {
            // Set whenever an element is at full alpha after this step, so the result stays true
            // on every call while an outline remains in STAY.
            bool isShowTitle = false;

            if (this.OutlineState[(int)OUTLINE.OUTLINE_UP] == OUTLINESTATE.OUTLINESTATE_RUNNING
             || this.OutlineState[(int)OUTLINE.OUTLINE_UP] == OUTLINESTATE.OUTLINESTATE_STAY)
            {
                // Both rows are added, and after clamping the alpha is exactly 0 or 1 at the ends,
                // which the equality tests below rely on. For example, a step of 0.2 reaches 1 on
                // the fifth call and sets STAY. A step of -0.1 starting from 1 reaches 0 on the
                // tenth call, which clears both steps and returns the edge to NONE.
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_UP] += this.addOutlineAlpha[0, (int)OUTLINE.OUTLINE_UP];
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_UP] += this.addOutlineAlpha[1, (int)OUTLINE.OUTLINE_UP];
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_UP] =
                    Math.Max(0, Math.Min(1, this.OutlineAlpha[(int)OUTLINE.OUTLINE_UP]));
                if (this.OutlineAlpha[(int)OUTLINE.OUTLINE_UP] == 1.0f)
                {
                    this.OutlineState[(int)OUTLINE.OUTLINE_UP] = OUTLINESTATE.OUTLINESTATE_STAY;
                    isShowTitle = true;
                }
                else if (this.OutlineAlpha[(int)OUTLINE.OUTLINE_UP] == 0.0f)
                {
                    this.addOutlineAlpha[0, (int)OUTLINE.OUTLINE_UP]
                        = this.addOutlineAlpha[1, (int)OUTLINE.OUTLINE_UP] = 0.0f;
                    this.OutlineState[(int)OUTLINE.OUTLINE_UP] = OUTLINESTATE.OUTLINESTATE_NONE;
                }
            }

            if (this.OutlineState[(int)OUTLINE.OUTLINE_LD] == OUTLINESTATE.OUTLINESTATE_RUNNING
             || this.OutlineState[(int)OUTLINE.OUTLINE_LD] == OUTLINESTATE.OUTLINESTATE_STAY)
            {
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_LD] += this.addOutlineAlpha[0, (int)OUTLINE.OUTLINE_LD];
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_LD] += this.addOutlineAlpha[1, (int)OUTLINE.OUTLINE_LD];
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_LD] =
                    Math.Max(0, Math.Min(1, this.OutlineAlpha[(int)OUTLINE.OUTLINE_LD]));
                if (this.OutlineAlpha[(int)OUTLINE.OUTLINE_LD] == 1.0f)
                {
                    this.OutlineState[(int)OUTLINE.OUTLINE_LD] = OUTLINESTATE.OUTLINESTATE_STAY;
                    isShowTitle = true;
                }
                else if (this.OutlineAlpha[(int)OUTLINE.OUTLINE_LD] == 0.0f)
                {
                    this.addOutlineAlpha[0, (int)OUTLINE.OUTLINE_LD]
                        = this.addOutlineAlpha[1, (int)OUTLINE.OUTLINE_LD] = 0.0f;
                    this.OutlineState[(int)OUTLINE.OUTLINE_LD] = OUTLINESTATE.OUTLINESTATE_NONE;
                }
            }

            if (this.OutlineState[(int)OUTLINE.OUTLINE_LU] == OUTLINESTATE.OUTLINESTATE_RUNNING
                || this.OutlineState[(int)OUTLINE.OUTLINE_LU] == OUTLINESTATE.OUTLINESTATE_STAY)
            {
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_LU] += this.addOutlineAlpha[0, (int)OUTLINE.OUTLINE_LU];
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_LU] += this.addOutlineAlpha[1, (int)OUTLINE.OUTLINE_LU];
                this.OutlineAlpha[(int)OUTLINE.OUTLINE_LU] =
                    Math.Max(0, Math.Min(1, this.OutlineAlpha[(int)OUTLINE.OUTLINE_LU]));
                if (this.OutlineAlpha[(int)OUTLINE.OUTLINE_LU] == 1.0f)
                {
                    this.OutlineState[(int)OUTLINE.OUTLINE_LU] = OUTLINESTATE.OUTLINESTATE_STAY;
                    isShowTitle = true;
                }
                else if (this.OutlineAlpha[(int)OUTLINE.OUTLINE_LU] == 0.0f)
                {
                    this.addOutlineAlpha[0, (int)OUTLINE.OUTLINE_LU]
                        = this.addOutlineAlpha[1, (int)OUTLINE.OUTLINE_LU] = 0.0f;
                    this.OutlineState[(int)OUTLINE.OUTLINE_LU] = OUTLINESTATE.OUTLINESTATE_NONE;
                }
            }

            // The fill only fades in. On reaching 1 it moves to END, so it reports true once and
            // is not stepped again.
            if (this.PrimitiveState == PRIMITIVESTATE.PRIMITIVESTATE_RUNNING)
            {
                this.PrimitiveAlpha += addPrimitiveAlpha;
                this.PrimitiveAlpha = 
                    Math.Max(0, Math.Min(1, this.PrimitiveAlpha));
                if (this.PrimitiveAlpha == 1.0f)
                {
                    this.PrimitiveState = PRIMITIVESTATE.PRIMITIVESTATE_END;
                    isShowTitle = true;
                }
            }

            return isShowTitle;
        }

        /// <summary>
        /// 外枠の描画開始を行います。
        /// </summary>
        public void StartOutline(OUTLINE outline, bool my)
        {
            // The calling side's row gets +0.2 and the other row is zeroed, so the latest start
            // sets the direction, even during a fade-out.
            this.addOutlineAlpha[my ? 0 : 1, (int)outline] = 0.2f;
            this.addOutlineAlpha[my ? 1 : 0, (int)outline] = 0.0f;
            // NONE, READY and END restart the edge; RUNNING and STAY keep their state and only
            // take the new step.
            if (this.OutlineState[(int)outline] < OUTLINESTATE.OUTLINESTATE_RUNNING 
             || this.OutlineState[(int)outline] == OUTLINESTATE.OUTLINESTATE_END)
            {
                this.OutlineState[(int)outline] = OUTLINESTATE.OUTLINESTATE_RUNNING;
            }
        }

        /// <summary>
        /// 外枠の描画終了を行います。
        /// </summary>
        public void EndOutline(OUTLINE outline, bool my)
        {
            // The -0.1 fade-out step goes into the calling side's row only when the other side's
            // row is zero; otherwise the call changes nothing.
            if (this.addOutlineAlpha[my ? 1 : 0, (int)outline] == 0)
                this.addOutlineAlpha[my ? 0 : 1, (int)outline] = -0.1f;
        }

        public void StartPrimitive()
        {
            // Starts only from NONE; once the state is END, further calls do nothing until
            // Initialize sets it back to NONE.
            if (this.PrimitiveState < PRIMITIVESTATE.PRIMITIVESTATE_RUNNING)
            {
                this.addPrimitiveAlpha = 0.2f;
                this.PrimitiveState = PRIMITIVESTATE.PRIMITIVESTATE_RUNNING;
            }
        }
    }
}
