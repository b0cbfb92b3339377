/*
 * Keeps an ordered list of 3D points that can be transformed in place by a matrix, bounded by an
 * axis-aligned box, and copied into another list.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Effects
{
    internal class VectorList
    {
        List<Vector3> pointList;

        /// <summary>
        /// コンストラクタ
        /// 空の状態で初期化を行う
        /// </summary>
        public VectorList()
        {
            pointList = new List<Vector3>();
        }

        /// <summary>
        /// コンストラクタ
        /// コピーを作る
        /// </summary>
        /// <param name="list"></param>
        public VectorList(VectorList list)
        {
            pointList = new List<Vector3>();
            // Copy clears this new instance and appends each source point, so afterwards the two
            // lists have separate storage.
            list.Copy( this );
        }

        public void Add( Vector3 vec )
        {
            pointList.Add( vec );
        }

        public void Clear()
        {
            pointList.Clear();
        }

        public void Transform( Matrix mat )
        {
            int size = pointList.Count;
            for ( int i = 0; i < size; ++i )
            {
                Vector3 vec = pointList[ i ];
                vec = D3DXUtil.Vec3TransformCoord( vec, mat );
                pointList[ i ] = vec;
            }
        }

        public void GetAABB( out Vector3 min, out Vector3 max )
        {
            int size = pointList.Count;

            if ( size > 0 )
            {
                // The box starts at the first point; an empty list yields min and max both zero.
                min = max = pointList[ 0 ];
                for ( int i = 1; i < size; ++i )
                {
                    // The else is enough: a value that raises max is above the current max, which
                    // is at least min, so it cannot also lower min.
                    if ( max.X < pointList[ i ].X ) max.X = pointList[ i ].X;
                    else if ( min.X > pointList[ i ].X ) min.X = pointList[ i ].X;
                    if ( max.Y < pointList[ i ].Y ) max.Y = pointList[ i ].Y;
                    else if ( min.Y > pointList[ i ].Y ) min.Y = pointList[ i ].Y;
                    if ( max.Z < pointList[ i ].Z ) max.Z = pointList[ i ].Z;
                    else if ( min.Z > pointList[ i ].Z ) min.Z = pointList[ i ].Z;
                }
            }
            else
            {
                min = max = Vector3.Zero;
            }
        }

        /// <summary>
        /// 値をリストへコピー
        /// </summary>
        /// <param name="list"></param>
        public void Copy( VectorList list )
        {
            // The target is cleared first, so it ends up holding exactly this list's points in the
            // same order.
            list.Clear();
            int size = pointList.Count;
            for ( int i = 0; i < size; ++i )
            {
                list.Add( pointList[ i ] );
            }
        }
    }
}
