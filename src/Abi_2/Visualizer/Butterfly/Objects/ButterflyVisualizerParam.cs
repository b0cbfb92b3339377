/*
 * Builds the butterfly visualizer's settings from a generic VisualizerParam, reading named values
 * directly and scanning its record list for the rest. The constructor sets the fixed scroll
 * coefficients first. It then fills the default colors, animation key lists, curtain layers and
 * ring radii, each kept in its own small holder class. Animation and curtain settings come from
 * walking every record and keeping those whose group is "anime" or "curtain".
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Abi_2_Library.Visualizer;

namespace Abi_2.Visualizer.Butterfly.Objects
{
	class DefaultParam
	{
		public Color	BackGround;
		public Color	StemColor;
	}
	class AnimeParam
	{
		public List<AnimeKey>[]	AnimeList;
	}
	class CurtainParam
	{
		public List<CurtainInfo>	CurtainInfos;
	}
	class RingParam
	{
		public float	RadiusW;
		public float	RadiusH;
	}

	class ButterflyVisualizerParam
	{
		public DefaultParam	DefaultParam;
		public float		MGFLevel;

		public float		ScrollReduction;	// スクロール抑止係数.
		public float		ScrollSpeed;		// スクロール速度制御係数.
		public float		MaxScrollSpeed;		// スクロールスピード最大!.

		public AnimeParam	AnimeParam;

		public CurtainParam	CurtainParam;

		public RingParam	RingParam;

		public Color WireColor
		{
			get;
			private set;
		}

		public ButterflyVisualizerParam( VisualizerParam vp )
		{
			ScrollReduction			= 0.5f;
			ScrollSpeed				= 0.035f;	// スクロール速度制御.
			MaxScrollSpeed			= 0.2f;	// スピードの最大値.

			SetDefaultParam(vp);
			SetAnimeParam(vp);
			SetCurtainParam(vp);
			SetRingParam(vp);
		}

		void SetDefaultParam( VisualizerParam vp )
		{
			DefaultParam	= new DefaultParam();

			WireColor				= vp.GetColorParam("def","wirecol");
			MGFLevel				= vp.GetFloatParam("def","MGFLevel");

			DefaultParam.BackGround	= vp.GetColorParam("def","background");
			DefaultParam.StemColor	= vp.GetColorParam("def","stemcol");
		}

		void SetAnimeParam( VisualizerParam vp )
		{
			AnimeParam	= new AnimeParam();

			// Thirteen slots, one per entry in the lookup table below, indexed by each ANIMETYPE's
			// integer value; a slot stays null unless some record names that type.
			AnimeParam.AnimeList	= new List<AnimeKey>[13];
			
			Dictionary<string,ANIMETYPE>	tTbl	= new Dictionary<string,ANIMETYPE>();
			tTbl.Add( "0"			, ANIMETYPE.Ripple );
			tTbl.Add( "circle"		, ANIMETYPE.Circle );

			tTbl.Add( "flower"		, ANIMETYPE.Flower );
			tTbl.Add( "flower0"		, ANIMETYPE.Flower0 );
			tTbl.Add( "flower1"		, ANIMETYPE.Flower1 );
			tTbl.Add( "flower2"		, ANIMETYPE.Flower2 );
			tTbl.Add( "flower3"		, ANIMETYPE.Flower3 );
			tTbl.Add( "flower4"		, ANIMETYPE.Flower4 );
			tTbl.Add( "flower5"		, ANIMETYPE.Flower5 );

			tTbl.Add( "DotCircle"	, ANIMETYPE.DotCircle );

			tTbl.Add( "keseran"		, ANIMETYPE.Keseran );

			tTbl.Add( "spark"		, ANIMETYPE.Spark );
			tTbl.Add( "star"		, ANIMETYPE.Star );

			for( int i=0;i<vp.Params.Count;i++ )
			{
				VisualizerParamRecord	r	= vp.Params[i];

				if( r.group!="anime" )
				{	continue;
				}

				string		s			= r.argument;
				// The argument is looked up directly, so a record whose argument is not in the
				// table throws KeyNotFoundException.
				ANIMETYPE	animeType	= tTbl[s];

				float		frame		= r.float_value;
				Rectangle	uv			= r.rect_value;
				bool		loop		= r.bool_value;

				if( AnimeParam.AnimeList[(int)animeType]==null )
				{
					AnimeParam.AnimeList[(int)animeType] = new List<AnimeKey>();
				}
				List<AnimeKey>	list=AnimeParam.AnimeList[(int)animeType];

				AnimeKey	key	= new AnimeKey();
				key.Frame	= frame;
				key.UvRect	= uv;
				key.Loop	= loop;
				// Keys are appended in record order, so the order of records in vp decides the
				// order of a type's key frames.
				list.Add(key);
			}
		}

		void SetCurtainParam( VisualizerParam vp )
		{
			CurtainParam	= new CurtainParam();

			CurtainParam.CurtainInfos	= new List<CurtainInfo>();

			// Counts accepted records so each gets its layer in order: the first "info" record is
			// layer 0, the third is layer 2.
			int		layer=0;
			
			for( int i=0;i<vp.Params.Count;i++ )
			{
				VisualizerParamRecord	r	= vp.Params[i];

				if( r.group!="curtain" )
				{	continue;
				}

				if( r.argument!="info" )
				{	continue;
				}

				CurtainInfo	ci	= new CurtainInfo();
				ci.PrimNum		= r.int_value;
				ci.Color		= r.color_value;
				ci.RotateSpeed	= r.float_value;

				ci.Layer		= layer;	// レイヤ番号.
				// Depth is fixed here rather than read from the record.
				ci.Depth		= 150;		// 深さ.

				CurtainParam.CurtainInfos.Add(ci);

				layer++;
			}

		}

		void SetRingParam( VisualizerParam vp )
		{
			RingParam	= new RingParam();

			RingParam.RadiusW	= vp.GetFloatParam("ring","radw");
			RingParam.RadiusH	= vp.GetFloatParam("ring","radh");
		}
	}
}
