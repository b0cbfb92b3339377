/*
 * Models colored panels on a credit stage that a player grabs, joins into groups and scores. When
 * CatchPanel grabs a panel that has no group, that panel becomes the root of a new group and sits
 * at the center of its own 5×5 grid. CheckLink lets another panel that touches a grouped one take
 * the free grid cell beside it. After that, the root's grid is re-blocked with a shared dummy, and
 * every member's position and angle is recomputed from the root. Update, called on a root, drifts
 * a released group forward while the group holds a full 2×2 block, and erases the group once it
 * passes the camera. The static scoring, erase and recolor helpers all read the root's grid, so
 * they give the same result from any member of a group.
 */
using System;
using System.Linq;
using Abi_2_Library;
using Abi_2_Library.Credit;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Credit
{
    public class SEP
    {
        /// <summary>
        /// True while a player holds the panel. CatchPanel sets it and ReleasePanel clears it; on a
        /// root, Update uses it to choose between drifting the group and showing 2×2 effects.
        /// </summary>
        public bool IsCatch { get; set; }
        /// <summary>
        /// Spacing along the position axis between neighboring grid rows. UpdatePosition steps by
        /// it, and Update divides by it to get boneindex, so position 1.3 gives bone 2.
        /// </summary>
        private const float sepsize = 0.5f;
        /// <summary>
        /// Angle in degrees between neighboring grid columns. It is also the width of the contact
        /// window in ContactTest and the shift applied near the 0/360 seam.
        /// </summary>
        private const float sepangle = 22.5f;
        private const int linkframe = 1;        //リンクさせるのにかかるフレーム数
        /// <summary>
        /// Once members occupy this many distinct rows or columns, UpdateSepTable blocks every
        /// empty row or column, which keeps a group within three rows and three columns.
        /// </summary>
        private const int SepTableWidth = 3;
        /// <summary>
        /// Step added to a released root's position on each Update: 0.5 / 4 = 0.125. moveoffset
        /// stays 0 until ReleasePanel sets it to this value.
        /// </summary>
        private const float selfmove = 0.5f / 4;

        public int ID;
        /// <summary>
        /// Place along the stage axis. Update compares it with the camera's Z, and EraseGroup uses
        /// it as the Z of the effect point.
        /// </summary>
        public float position;
        /// <summary>
        /// Rotation in degrees around the Z axis. It may be any value, because ContactTest reduces
        /// it with % 360.
        /// </summary>
        public float angle;
        public CreditStageColorType ColorType;
        public Color color;
        public int boneindex;
        /// <summary>
        /// -1 until the panel roots a group in CatchPanel or joins one in SetLinkPoint; every group
        /// query returns early on -1.
        /// </summary>
        public int GroupID;
        /// <summary>
        /// Read only in CheckLink, where a target that has this set is never linked to.
        /// </summary>
        public SEP linkCandidate;
        public int linkcounter = -1;
        /// <summary>
        /// EraseGroup clears this for every member. Scoring, erasing and recoloring return early
        /// for a disabled target, and CheckLink skips disabled targets.
        /// </summary>
        public bool isEnable;
        public float speedoffset;
        /// <summary>
        /// Set only by CatchPanel; Update moves the group and lays out its members only from the
        /// root.
        /// </summary>
        public bool isGroupRoot;
        public GamePlayerInfo CatchPlayer;
        public CursorStick StickType;
        /// <summary>
        /// Root of this panel's group, which is the panel itself for a root. It stays null until
        /// CatchPanel or SetLinkPoint sets it.
        /// </summary>
        private SEP Seproot;
        private float moveoffset;
        /// <summary>
        /// Names the four slots of isUVAnime as Update reads them.
        /// </summary>
        private enum SEPAngleType
        {
            Back, Right, Front, Left
        }
        /// <summary>
        /// Result of ContactTest, naming the side of the contact, with None meaning no link;
        /// ContactTest never returns Same.
        /// </summary>
        private enum linkangle
        {
            None, Same, Back, Right, Front, Left
        }

        public bool IsEffect;

        /// <summary>
        /// Update calls left in the current edge animation. SetPanelEffect sets it to
        /// PanelEffectCount, and Update counts it down, then restores the rest offsets at 0.
        /// </summary>
        int UVAnimeCount;
        const int PanelEffectCount = 100;

        /// <summary>
        /// Texture offsets scrolled by Update during an edge animation. The four starting values
        /// are the rest values that Update and SetPanelEffect restore.
        /// </summary>
        public Vector2 UVOffset = new Vector2(0f, 0f);
        public Vector2 UVOffset2 = new Vector2(0.6f, 0.6f);
        public Vector2 UVOffset1_2 = new Vector2(-0.4f, -0.4f);
        public Vector2 UVOffset2_2 = new Vector2(1f, 1f);

        /// <summary>
        /// SetPanelEffect stores its l, r, t and b flags in slots 0 to 3. Update reads those slots
        /// as SEPAngleType Back, Right, Front and Left.
        /// </summary>
        bool[] isUVAnime = new bool[4];
        
        /// <summary>
        /// 5×5 grid indexed [column][row]. The first index steps the angle by sepangle, and the
        /// second steps the position down by sepsize. Each cell holds a member, null for a free
        /// cell, or dummy for a blocked one.
        /// </summary>
        SEP[][] SepTable;
        /// <summary>
        /// Cell of this panel in its root's SepTable.
        /// </summary>
        public int tableX;
        public int tableY;

        /// <summary>
        /// Shared marker for blocked cells. Scoring and layout treat it as empty, but SetLinkPoint
        /// fills only null cells, so a dummy cell never takes a panel.
        /// </summary>
        static SEP dummy;

        private struct SerchInfo
        {
            public int X;
            public int Y;

            public SerchInfo(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Flags for UpdateSepTable: tablecheckX[r] marks row r (second index) as occupied, and
        /// tablecheckY[c] marks column c (first index).
        /// </summary>
        bool[] tablecheckX;
        bool[] tablecheckY;

        Stage stage;
        /// <summary>
        /// Milliseconds before this panel can start another 2×2 effect. SetSSEffect sets it to
        /// 12000, and Update subtracts the elapsed time.
        /// </summary>
        int effecttimer;

        /// <summary>
        /// Sources of ID and GroupID; each new panel or new group takes the next value.
        /// </summary>
        static int currentID = 0;
        static int currentGroupID = 0;

        /// <summary>
        /// Builds the shared dummy through the instance constructor with no stage, so the dummy
        /// also draws an ID from currentID.
        /// </summary>
        static SEP()
        {
            Reset();
            dummy = new SEP(new CreditSepDefinition(), null);
        }
        /// <summary>
        /// Copies position, angle and color type from the definition and maps the type to a draw
        /// color; a type outside the six cases keeps the default Color. Each panel gets the next
        /// ID, no group, and its own empty grid.
        /// </summary>
        public SEP(Abi_2_Library.Credit.CreditSepDefinition sepdef, Stage stage)
        {
            this.position = sepdef.position;
            this.angle = sepdef.angle;
            this.stage = stage;
            this.ColorType = sepdef.color;
            switch (sepdef.color)
            {
                case CreditStageColorType.Red:
                    this.color = new Color(255, 0, 0, 225);
                    break;
                case CreditStageColorType.Green:
                    this.color = new Color(0, 255, 0, 225);
                    break;
                case CreditStageColorType.Blue:
                    this.color = new Color(0, 0, 255, 225);
                    break;
                case CreditStageColorType.Yellow:
                    this.color = new Color(255, 255, 0, 200);
                    break;
                case CreditStageColorType.Black:
                    this.color = new Color(0, 0, 0, 225);
                    break;
                case CreditStageColorType.White:
                    this.color = new Color(255, 255, 255, 225);
                    break;
            }
            this.ID = currentID++;
            this.GroupID = -1;
            this.moveoffset = 0.0f;
            this.IsCatch = false;

            // An odd width, so that width / 2 names a center cell, 2, with two cells on each side.
            int tablewidth = 5;
            SepTable = new SEP[tablewidth][];
            for (int i = 0; i < SepTable.Length; i++)
            {
                SepTable[i] = new SEP[tablewidth];
            }

            tablecheckX = new bool[tablewidth];
            tablecheckY = new bool[tablewidth];
        }

        public static void Reset()
        {
            currentID = 0;
            currentGroupID = 0;
        }

        /// <summary>
        /// Grabbing a panel with no group starts a new group rooted at it. Grabbing a panel that
        /// already has a group only sets IsCatch and keeps its group, player and stick.
        /// </summary>
        public void CatchPanel(CursorStick stick, GamePlayerInfo player)
        {
            if (this.GroupID == -1)
            {
                StickType = stick;
                this.CatchPlayer = player;
                this.GroupID = currentGroupID++;
                this.isGroupRoot = true;
                this.Seproot = this;
                // 5 / 2 = 2 in integer division, so the root takes cell [2][2].
                int seproot = SepTable.Length / 2;
                SepTable[seproot][seproot] = this;
                this.tableX = seproot;
                this.tableY = seproot;
                // The left stick gets a weaker pulse (0.1) than any other stick (0.3); both use
                // the same duration argument, 200.
                if (stick == CursorStick.Left)
                {
                    player.SetVibration(stick, 0.1f, 200);
                }
                else
                {
                    player.SetVibration(stick, 0.3f, 200);
                }
            }
            this.IsCatch = true;
        }

        /// <summary>
        /// Setting moveoffset makes Update drift the group forward from now on, as long as this
        /// panel is a root and its group has a full 2×2 block.
        /// </summary>
        public void ReleasePanel()
        {
            CatchPlayer = null;
            this.IsCatch = false;
            this.moveoffset = selfmove;
        }

        /// <summary>
        /// Null for a panel that has never rooted or joined a group.
        /// </summary>
        public SEP GetRoot()
        {
            return this.Seproot;
        }

        /// <summary>
        /// Tries targets in list order. A target counts only if it is enabled, grouped and has no
        /// linkCandidate, and ContactTest finds a side. If the cell beside such a target is taken
        /// or off the grid, the search moves on to the next target.
        /// </summary>
        public void CheckLink(SEP[] targetlist)
        {
            for (int i = 0; i < targetlist.Length; i++)
            {
                SEP target = targetlist[i];
                if (target != this && target != null && target.isEnable && target.GroupID != -1 && target.linkCandidate == null)
                {
                    linkangle angle = this.ContactTest(target);
                    if (angle != linkangle.None)
                    {
                        // Stopping at the first success means one call links this panel into at
                        // most one group.
                        if (SetLinkAngle(target, angle))
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the contact side into the cell beside the target in its root's grid: Back is row
        /// +1, Front row -1, Right column -1 and Left column +1. For example, a target at [2][2]
        /// with Back contact asks for [2][3].
        /// </summary>
        private bool SetLinkAngle(SEP target, linkangle angle)
        {
            if (target.Seproot == null)
            {
                throw new InvalidOperationException("Seprootがnullになっています。");
            }

            bool isLink = false;

            //繋ぎたいSEPのルートを提示する
            int tagetX = target.tableX;
            int tagetY = target.tableY;

            // Any other value, such as None or Same, leaves isLink false.
            switch (angle)
            {
                case linkangle.Back:
                    isLink = SetLinkPoint(target, target.Seproot, tagetX, tagetY + 1);
                    break;
                case linkangle.Right:
                    isLink = SetLinkPoint(target, target.Seproot, tagetX - 1, tagetY);
                    break;
                case linkangle.Front:
                    isLink = SetLinkPoint(target, target.Seproot, tagetX, tagetY - 1);
                    break;
                case linkangle.Left:
                    isLink = SetLinkPoint(target, target.Seproot, tagetX + 1, tagetY);
                    break;
            }

            return isLink;
        }

        /// <summary>
        /// ターゲットの付け根にリンクをはる
        /// </summary>
        private bool SetLinkPoint(SEP target, SEP root, int x, int y)
        {
            if (x < 0 || y < 0 || x >= root.SepTable.Length || y >= root.SepTable.Length)
            {
                return false;
            }

            if (root.SepTable[x][y] == null)
            {
                // From SetLinkAngle, root is target.Seproot, so this writes into the same grid
                // that was just checked.
                target.Seproot.SepTable[x][y] = this;
                //あとはグループを合わせておく
                this.GroupID = target.GroupID;
                this.Seproot = target.Seproot;
                this.tableX = x;
                this.tableY = y;

                #region テスト

                //テストとしてリンクの隣にある奴にバイブレーションをお見舞いする
                if (root.CatchPlayer != null)
                {
                    if (root.StickType == CursorStick.Left)
                    {
                        root.CatchPlayer.SetVibration(root.StickType, 0.2f, 300);
                    }
                    else
                    {
                        root.CatchPlayer.SetVibration(root.StickType, 0.4f, 300);
                    }
                }
                #endregion
                // The edge effect reads the grid with the new panel already in place. Then the
                // root re-blocks rows and columns, and only after that recomputes every member's
                // position and angle, including this panel's.
                SetPanelEffect(target.Seproot.SepTable, x, y);
                this.Seproot.UpdateSepTable();
                this.Seproot.UpdatePosition();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both panels must lie within 22.5 degrees and 0.5 position units of each other. Below
        /// 11.25 degrees they share a column: a gap over 0.1 gives Back (target ahead) or Front
        /// (target behind), and a smaller gap gives None. Otherwise the sign of the angle gap gives
        /// Left or Right; for example, this at angle 0 and target at 22.5 gives Right.
        /// </summary>
        private linkangle ContactTest(SEP target)
        {
            float distance = target.position - this.position;
            float absdistance = Math.Abs(distance);
            // C# % keeps the sign of the dividend, so a negative angle stays negative here.
            float currentangle = this.angle % 360;
            float targetangle = target.angle % 360;
            float absangle = Math.Abs(currentangle - targetangle);
            // Near the seam, both angles are shifted by 22.5 before the modulo. For example, 350
            // and 5 differ by 345 and become 12.5 and 27.5, a gap of 15.
            if (absangle >= 360 - sepangle)
            {
                currentangle = (this.angle + sepangle) % 360f;
                targetangle = (target.angle + sepangle) % 360f;
            }

            float angle = targetangle - currentangle;
            float absangle2 = Math.Abs(angle);
            if (absangle2 <= 22.5f && absdistance <= 0.5f)
            {
                if (absangle2 < 11.25f)
                {
                    if (distance > 0.1f)
                    {
                        return linkangle.Back;
                    }
                    else if (distance < -0.1f)
                    {
                        return linkangle.Front;
                    }
                }
                else
                {
                    if (angle < 0)
                    {
                        return linkangle.Left;
                    }
                    else if (angle > 0)
                    {
                        return linkangle.Right;
                    }
                }
            }

            return linkangle.None;
        }

        /// <summary>
        /// Each call advances this panel's edge animation and effect timer. Only on a group root
        /// does it also move the group and refresh the layout of all members.
        /// </summary>
        public void Update(SepNode sepnode, GameTime gametime)
        {
            float camera = 0f;

            #region SEP_UVのアニメーション

            // While the counter runs, each flagged slot scrolls its pair of offsets by 0.01 and
            // 0.02 per call. Over the 100 calls that SetPanelEffect sets, UVOffset2.X goes from
            // 0.6 to -0.4.
            if (UVAnimeCount > 0)
            {
                if (isUVAnime[(int)SEPAngleType.Back])
                {
                    this.UVOffset2.X -= 0.01f;
                    this.UVOffset2_2.X -= 0.02f;
                }
                if (isUVAnime[(int)SEPAngleType.Right])
                {
                    this.UVOffset.X += 0.01f;
                    this.UVOffset1_2.X += 0.02f;
                }
                if (isUVAnime[(int)SEPAngleType.Front])
                {
                    this.UVOffset2.Y -= 0.01f;
                    this.UVOffset2_2.Y -= 0.02f;
                }
                if (isUVAnime[(int)SEPAngleType.Left])
                {
                    this.UVOffset.Y += 0.01f;
                    this.UVOffset1_2.Y += 0.02f;
                }
                UVAnimeCount--;
            }
            else
            {
                UVOffset = new Vector2(0f, 0f);
                UVOffset2 = new Vector2(0.6f, 0.6f);
                UVOffset1_2 = new Vector2(-0.4f, -0.4f);
                UVOffset2_2 = new Vector2(1f, 1f);
            }

            #endregion

            // Without a current camera the threshold stays at Z 0, so a drifting group is erased
            // once its root passes position 15.
            if (sepnode.SceneGraphManager.CurrentCamera != null)
            {
                camera = sepnode.SceneGraphManager.CurrentCamera.Position.Position.Z;
            }

            if (effecttimer > 0)
            {
                // Elapsed milliseconds are truncated to int before they are subtracted.
                effecttimer -= (int)gametime.ElapsedGameTime.TotalMilliseconds;
            }

            if (this.isGroupRoot)
            {
                // A released root moves only while CheckGroupScore finds at least one full 2×2
                // block. A disabled root scores 0, so it stops.
                if (!this.IsCatch && CheckGroupScore(this) > 0)
                {
                    this.position += moveoffset;
                    this.boneindex = (int)(this.position / sepsize);

                    // Past 15 units beyond the camera, the whole group is disabled with no
                    // explosion or sound.
                    if (this.position > camera + 15f)
                    {
                        EraseGroup(this, false);
                    }
                }
                else if (this.IsCatch)
                {
                    SetSSEffect(this, sepnode);
                }
                // Runs for every root whether it moved or not, so members follow any change to the
                // root's position or angle.
                this.UpdateSepTable();
                this.UpdatePosition();
            }
        }

        /// <summary>
        /// Counts occupied rows and columns. Once three distinct rows are used, every null cell in
        /// an unused row becomes dummy, and the same holds for columns. For example, members in
        /// rows 1, 2 and 3 turn every null cell of rows 0 and 4 into dummy, while null cells in
        /// rows 1 to 3 stay free. Dummy cells are never cleared here.
        /// </summary>
        private void UpdateSepTable()
        {
            int widx = 0;
            int widy = 0;
            for (int i = 0; i < SepTable[0].Length; i++)
            {
                tablecheckX[i] = false;
                for (int j = 0; j < SepTable.Length; j++)
                {
                    if (SepTable[j][i] != null && SepTable[j][i] != dummy)
                    {
                        tablecheckX[i] = true;
                        widx++;
                        break;
                    }
                }
            }

            for (int i = 0; i < SepTable.Length; i++)
            {
                tablecheckY[i] = false;
                for (int j = 0; j < SepTable[i].Length; j++)
                {
                    if (SepTable[i][j] != null && SepTable[i][j] != dummy)
                    {
                        tablecheckY[i] = true;
                        widy++;
                        break;
                    }
                }
            }

            for (int i = 0; i < SepTable.Length; i++)
            {
                for (int j = 0; j < SepTable.Length; j++)
                {
                    if (SepTable[j][i] == null)
                    {
                        if ((widx >= SepTableWidth && !tablecheckX[i]) || (widy >= SepTableWidth && !tablecheckY[j]))
                        {
                            SepTable[j][i] = dummy;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out members from the root. Cell [i][j] gets angle root.angle + (i − 2) × 22.5,
        /// position root.position + (2 − j) × 0.5, and the root's boneindex; for [3][1] that means
        /// 22.5 degrees more and 0.5 further. The root is skipped, and its own cell [2][2] already
        /// matches its values.
        /// </summary>
        private void UpdatePosition()
        {

            // 5 / 2 = 2, so column 0 starts 45 degrees before the root. The local sepangle hides
            // the constant, which is why SEP.sepangle is written out.
            float sepangle = this.angle - (SepTable.Length / 2 * SEP.sepangle);
            for (int i = 0; i < SepTable.Length; i++)
            {
                float distance = (this.position + SepTable.Length / 2 * SEP.sepsize);

                for (int j = 0; j < SepTable[i].Length; j++)
                {
                    SEP target = SepTable[i][j];

                    if (target != null && target != dummy && target != this)
                    {
                        target.position = distance;
                        target.angle = sepangle;
                        target.boneindex = this.boneindex;
                    }

                    distance -= SEP.sepsize;
                }

                sepangle += SEP.sepangle;
            }
        }

        /// <summary>
        /// Counts full 2×2 blocks of real panels in the group's grid, with overlapping blocks
        /// counted separately, so a full 3×3 gives 4. Returns 0 for an ungrouped or disabled
        /// target.
        /// </summary>
        public static int CheckGroupScore(SEP target)
        {
            if (target.GroupID == -1 || !target.isEnable)
            {
                return 0;
            }
            int score = 0;
            SEP[][] table = target.Seproot.SepTable;

            for (int i = 0; i < table.Length - 1; i++)
            {
                for (int j = 0; j < table[i].Length - 1; j++)
                {
                    if (table[i][j] != null && table[i][j] != dummy &&
                        table[i + 1][j] != null && table[i + 1][j] != dummy &&
                        table[i][j + 1] != null && table[i][j + 1] != dummy &&
                        table[i + 1][j + 1] != null && table[i + 1][j + 1] != dummy)
                    {
                        score++;
                    }
                }
            }
            return score;
        }

        /// <summary>
        /// Tallies the group's Red, Green, Blue and Yellow panels into colorresult, then adds
        /// CheckSSScore for each full 2×2 block. sssize counts the blocks and phrase sums their
        /// phrase values. If there is no block at all, each 3×3 ring of eight panels around an
        /// empty or dummy center adds 500 to the score and 6 to phrase, and sets isUnique.
        /// </summary>
        public static int CheckGroupScore(SEP target, CreditStageColorType scoreColor, out int phrase, out int sssize, out SSColor colorresult,
            out bool Yellowss, out bool isUnique)
        {
            // All outs are assigned before the early return, so callers get defined values on
            // every path.
            isUnique = false;
            Yellowss = false;
            colorresult = new SSColor();
            phrase = 0;
            sssize = 0;
            if (target.GroupID == -1 || !target.isEnable)
            {
                return 0;
            }

            int score = 0;
            int ph = 0;
            SEP[][] table = target.Seproot.SepTable;


            for (int y = 0; y < table.Length; y++)
            {
                for (int x = 0; x < table[y].Length; x++)
                {
                    if (table[y][x] != null && table[y][x] != dummy)
                    {
                        switch (table[y][x].ColorType)
                        {
                            case CreditStageColorType.Red:
                                colorresult.Red++; break;
                            case CreditStageColorType.Green:
                                colorresult.Green++; break;
                            case CreditStageColorType.Blue:
                                colorresult.Blue++; break;
                            case CreditStageColorType.Yellow:
                                colorresult.Yellow++; break;
                        }
                    }
                }
            }

            for (int y = 0; y < table.Length - 1; y++)
            {
                for (int x = 0; x < table[y].Length - 1; x++)
                {
                    if (table[y][x] != null && table[y][x] != dummy &&
                        table[y + 1][x] != null && table[y + 1][x] != dummy &&
                        table[y][x + 1] != null && table[y][x + 1] != dummy &&
                        table[y + 1][x + 1] != null && table[y + 1][x + 1] != dummy)
                    {
                        sssize++;

                        // Yellowss is overwritten by each block, so it holds the result for the
                        // last full block scanned.
                        score += CheckSSScore(table, y, x, scoreColor, out ph, out Yellowss);
                        phrase += ph;
                    }
                }
            }

            // Any 2×2 block inside a 3×3 square covers its center, so a ring with an empty center
            // holds no block of its own.
            if (sssize == 0)
            {
                for (int y = 0; y < table.Length - 2; y++)
                {
                    for (int x = 0; x < table[y].Length - 2; x++)
                    {
                        if (table[y][x] != null && table[y][x] != dummy &&
                            table[y + 1][x] != null && table[y + 1][x] != dummy &&
                            table[y + 2][x] != null && table[y + 2][x] != dummy &&
                            table[y][x + 1] != null && table[y][x + 1] != dummy)
                        {

                            if (table[y + 1][x + 1] == null || table[y + 1][x + 1] == dummy)
                            {
                                if (table[y + 2][x + 1] != null && table[y + 2][x + 1] != dummy &&
                                    table[y][x + 2] != null && table[y][x + 2] != dummy &&
                                    table[y + 1][x + 2] != null && table[y + 1][x + 2] != dummy &&
                                    table[y + 2][x + 2] != null && table[y + 2][x + 2] != dummy)
                                {
                                    score += 500;
                                    phrase += 6;
                                    isUnique = true;
                                }
                            }
                        }
                    }
                }
            }

            return score;
        }
        /// <summary>
        /// ＳＳエフェクト表示
        /// </summary>
        public void SetSSEffect(SEP target, SepNode node)
        {
            SEP[][] table = target.Seproot.SepTable;

            int dtime = 0;
            for (int y = 0; y < table.Length - 1; y++)
            {
                for (int x = 0; x < table[y].Length - 1; x++)
                {
                    if (table[y][x] != null && table[y][x] != dummy &&
                        table[y + 1][x] != null && table[y + 1][x] != dummy &&
                        table[y][x + 1] != null && table[y][x + 1] != dummy &&
                        table[y + 1][x + 1] != null && table[y + 1][x + 1] != dummy)
                    {
                        if (table[y][x].effecttimer <= 0)
                        {
                            // The corner keeps this block from repeating its effect until Update
                            // has counted the 12000 down to 0.
                            table[y][x].effecttimer = 12000;
                            node.SetEffect(table[y][x], dtime, 2000);
                            dtime += 2000;

                            if (target.Seproot.CatchPlayer != null)
                            {
                                if (target.Seproot.StickType == CursorStick.Left)
                                {
                                    target.Seproot.CatchPlayer.SetVibration(target.Seproot.StickType, 0.4f, 400);
                                }
                                else
                                {
                                    target.Seproot.CatchPlayer.SetVibration(target.Seproot.StickType, 0.6f, 400);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// ２×２のマスのスコアを計算する。スコア色のパネルは倍率をかけて計算
        /// </summary>
        private static int CheckSSScore(SEP[][] table, int startx, int starty, CreditStageColorType scoreColor, out int phrase, out bool Yellowss)
        {
            int[] scores = { 10, 100, 150, 300 };
            float[] capacities = { 1f, 1.5f, 2f, 3f };
            int[] phrasescores = { 1, 1, 2, 3 };

            Yellowss = false;

            int score = 0;
            int maxphrase = 0;
            // Four slots indexed by the color type's numeric value, so every panel in a full block
            // needs a type whose value is 0 to 3.
            int[] colorpanel = new int[4];
            for (int j = startx; j < startx + 2; j++)
            {
                for (int i = starty; i < starty + 2; i++)
                {
                    colorpanel[(int)table[j][i].ColorType]++;
                }
            }

            if (colorpanel[(int)CreditStageColorType.Red] == 1 &&
                colorpanel[(int)CreditStageColorType.Blue] == 1 &&
                colorpanel[(int)CreditStageColorType.Yellow] == 1 &&
                colorpanel[(int)CreditStageColorType.Green] == 1)
            {
                score += 400;
                maxphrase = 2;
            }
            else
            {
                for (int i = 0; i < colorpanel.Length; i++)
                {
                    if (colorpanel[i] > 0)
                    {
                        int dscore = scores[colorpanel[i] - 1];
                        int sphrase = phrasescores[colorpanel[i] - 1];
                        if (i == (int)scoreColor)
                        {
                            dscore = (int)(dscore * capacities[colorpanel[i] - 1]);
                            sphrase *= 2;
                        }
                        score += dscore;
                        maxphrase = Math.Max(maxphrase, sphrase);
                    }
                }
            }

            // Four Yellow panels score 300, or 900 when Yellow is scoreColor, and also set
            // Yellowss.
            if (colorpanel[(int)CreditStageColorType.Yellow] == 4)
            {
                Yellowss = true;
            }

            phrase = maxphrase;
            return score;
        }

        /// <summary>
        /// 色グループを崩す場合
        /// </summary>
        public static int EraseGroup(SEP target, bool isEffect)
        {
            int count = 0;
            int yellowcount = 0;
            if (target.GroupID == -1 || !target.isEnable)
            {
                return count;
            }

            SEP[][] table = target.Seproot.SepTable;
            for (int i = 0; i < table.Length; i++)
            {
                for (int j = 0; j < table[i].Length; j++)
                {
                    if (table[i][j] != null && table[i][j] != dummy)
                    {
                        table[i][j].isEnable = false;
                        count++;

                        if (target.stage != null)
                        {
                            // The point (0, 1, position) turned around Z by the member's angle,
                            // which is a point at radius 1 around the stage axis; an angle of 90
                            // gives about (-1, 0, position).
                            Vector3 position = new Vector3(0, 1, table[i][j].position);
                            Matrix rotmat = Matrix.CreateRotationZ(MathHelper.ToRadians(table[i][j].angle));
                            position = Vector3.Transform(position, rotmat);

                            if (isEffect)
                            {
                                if (table[i][j].ColorType == CreditStageColorType.Yellow)
                                {
                                    yellowcount++;
                                }

                                target.stage.SpriteEffectManager.SetEffect(position, 0, 0.1f, "EnemyExplode");
                            }
                        }
                    }
                }
            }

            // yellowcount only grows when a stage exists, so the stage is non-null here. The sound
            // table is indexed [stage ID − 1][yellow count − 1], and an empty name plays nothing.
            if (isEffect && yellowcount > 0)
            {
                if (!string.IsNullOrEmpty(target.stage.CommonData.YellowSEPSE[target.stage.StageData.ID - 1][yellowcount - 1]))
                {
                    target.stage.AudioManager.PlaySE("Common", target.stage.CommonData.YellowSEPSE[target.stage.StageData.ID - 1][yellowcount - 1]);
                }
            }
            target.isEnable = false;
            return count;
        }

        /// <summary>
        /// 色グループの色を変える
        /// </summary>
        public static void ChangeGroupColor(SEP target, Color color)
        {
            if (target.GroupID == -1 || !target.isEnable)
            {
                return;
            }

            SEP[][] table = target.Seproot.SepTable;
            for (int i = 0; i < table.Length; i++)
            {
                for (int j = 0; j < table[i].Length; j++)
                {
                    if (table[i][j] != null && table[i][j] != dummy)
                    {
                        table[i][j].color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the edge animation around a newly filled cell. Each real neighbor flags its side
        /// that faces the new panel, and the new panel flags each side that has a real neighbor.
        /// Seen from the new cell, column −1 is right, column +1 left, row −1 back and row +1
        /// front.
        /// </summary>
        private void SetPanelEffect(SEP[][] SepTable, int X, int Y)
        {
            SEP left = null;
            SEP right = null;
            SEP back = null;
            SEP front = null;

            if (X > 0)
            {
                right = SepTable[X - 1][Y];
            }
            if (X < SepTable.Length - 1)
            {
                left = SepTable[X + 1][Y];
            }
            if (Y > 0)
            {
                back = SepTable[X][Y - 1];
            }
            if (Y < SepTable[X].Length - 1)
            {
                front = SepTable[X][Y + 1];
            }

            bool tl = false;
            bool tr = false;
            bool tf = false;
            bool tb = false;

            if (left != null && left != SEP.dummy)
            {
                left.SetPanelEffect(false, true, false, false);
                tl = true;
            }
            if (right != null && right != SEP.dummy)
            {
                right.SetPanelEffect(true, false, false, false);
                tr = true;
            }
            if (back != null && back != SEP.dummy)
            {
                back.SetPanelEffect(false, false, false, true);
                tb = true;
            }
            if (front != null && front != SEP.dummy)
            {
                front.SetPanelEffect(false, false, true, false);
                tf = true;
            }

            // Arguments go in l, r, t, b order, so tb lands in slot 2 and tf in slot 3.
            this.SetPanelEffect(tl, tr, tb, tf);
        }

        /// <summary>
        /// Restarts the animation from the rest offsets with the given flags; both branches set the
        /// same count of 100 Update calls.
        /// </summary>
        private void SetPanelEffect(bool l, bool r, bool t, bool b)
        {
            this.UVOffset = new Vector2(0f, 0f);
            this.UVOffset2 = new Vector2(0.6f, 0.6f);
            this.UVOffset1_2 = new Vector2(-0.4f, -0.4f);
            this.UVOffset2_2 = new Vector2(1f, 1f);
            this.isUVAnime[0] = l;
            this.isUVAnime[1] = r;
            this.isUVAnime[2] = t;
            this.isUVAnime[3] = b;
            if ((l && r) || (t && b))
            {
                this.UVAnimeCount = PanelEffectCount;
            }
            else
            {
                this.UVAnimeCount = PanelEffectCount;
            }
        }
    }
}
