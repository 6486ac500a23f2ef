/*
 * Converts between flat grid coordinates, isometric screen coordinates and server coordinates. The
 * view angle is stored as its sine, which squashes the vertical axis. Server values are scaled by
 * tileSize over mGlobalTileSize. The constructor precomputes the server scale factors, so changing
 * mGlobalTileSize afterwards affects only the methods that read it directly.
 */
using UnityEngine;
using System;

namespace BrataRen.Framework.Math{
	public class IsoTransform{
		private float mInverseGlobalTileSizeByTileSize;
		private float mInverseGlobalTileSizeByTileSizeByViewAngle;

		private float mTileSize = 1;
		private float mViewAngle = 1;

		public IsoTransform (float tileSize, float viewAngle) {
			mTileSize = tileSize;
			mViewAngle = Mathf.Sin (viewAngle * Mathf.Deg2Rad);
			// mGlobalTileSize already holds 100 here because field initializers run before the
			// constructor body; with tileSize 1 this factor is 0.01.
			mInverseGlobalTileSizeByTileSize = 1/mGlobalTileSize * mTileSize;
			mInverseGlobalTileSizeByTileSizeByViewAngle = mInverseGlobalTileSizeByTileSize * mViewAngle;
		}

		public UnityEngine.Vector2 cartToIso(UnityEngine.Vector2 cartCoords)
		{
			// Example with a 30 degree view (sine 0.5): cart (2,1) gives iso (3,-0.5).
			float isoCoordX = cartCoords.y + cartCoords.x;
			float isoCoordY = (cartCoords.y - cartCoords.x) * mViewAngle;

			return new UnityEngine.Vector2(isoCoordX,isoCoordY);
		}

		public UnityEngine.Vector2 cartToIsoCoords(float xPos, float yPos)
		{
			return new UnityEngine.Vector2((yPos + xPos),((yPos - xPos)*mViewAngle));
		}

		public UnityEngine.Vector2 isoToCart(UnityEngine.Vector2 isoCoords)
		{
			// Inverse of cartToIso: iso (3,-0.5) gives y = (3 + -1) / 2 = 1 and x = 3 - 1 = 2. A
			// view angle whose sine is 0 makes this divide by zero.
			float cartCoordY = ((isoCoords.x + isoCoords.y/mViewAngle)/2);
			float cartCoordX = (isoCoords.x - cartCoordY);

			return new UnityEngine.Vector2(cartCoordX,cartCoordY);
		}

		public UnityEngine.Vector2 isoToCartCoords(float xPos, float yPos)
		{
			float cartCoordY = ((xPos + yPos/mViewAngle)/2);
			float cartCoordX = (xPos - cartCoordY);

			return new UnityEngine.Vector2(cartCoordX,cartCoordY);
		}

		public void isoToCartCoords(float xPos, float yPos, out UnityEngine.Vector2 ret)
		{
			ret.y = ((xPos + yPos/mViewAngle)/2);
			ret.x = (xPos - ret.y);
		}

		public UnityEngine.Vector2 getCartesianGridCoordinatesAt(UnityEngine.Vector2 mouseClick,bool cellLock = true)
		{
			// The returned vector puts gridPosY first: a click at (4,2) with sine 0.5 and tile
			// size 1 gives gridPosX 3, gridPosY 1 and the result (1,3). cellLock floors both
			// values to whole cells.
			float nLocalPosX =mouseClick.x/2;
			float nLocalPosY = mouseClick.y * mViewAngle;

			float gridPosX = nLocalPosX + nLocalPosY;
			float gridPosY = nLocalPosX - nLocalPosY;

			if(cellLock)
			{
				return new UnityEngine.Vector2(Mathf.Floor(gridPosY/mTileSize),Mathf.Floor(gridPosX/mTileSize));
			}else
			{
				return new UnityEngine.Vector2((gridPosY/mTileSize),(gridPosX/mTileSize));
			}
		}

		public UnityEngine.Vector2 cartGridToIsoCellCenter(UnityEngine.Vector2 cartCoords,float xScale = 1f,float yScale = 1f)
		{
			// Adds half a cell on each axis, scaled per axis, before converting, so the result is
			// the cell's centre rather than its corner.
			return cartToIso(new UnityEngine.Vector2((cartCoords.x + 0.5f * xScale)*mTileSize,(cartCoords.y + 0.5f * yScale)*mTileSize));
		}

		public UnityEngine.Vector2 getIsoOffsetFromSize(UnityEngine.Vector2 size)
		{
			// Shifts by half the extra cells of a multi-cell footprint; a 1 by 1 size gives zero.
			return cartToIso(new UnityEngine.Vector2(0.5f*(size.x-1)*mTileSize,0.5f*(size.y-1) * mTileSize));
		}

		public float TileSize
		{
			get
			{
				return mTileSize;
			}
		}

		public float GlobalTileSize
		{
			get
			{
				return mGlobalTileSize;
			}
		}

		public float ViewAngle
		{
			get
			{
				return mViewAngle;
			}
		}

		public float mGlobalTileSize = 100;

		public float serverToIsoLength(float isodx, float isody, float serverLen)
		{
			// Scales a server length to an iso length along the direction (isodx, isody). For
			// direction (1,0) the result is serverLen times sqrt2 times tileSize over
			// mGlobalTileSize.
			float l_GlobalTileSizeByTileSize = mInverseGlobalTileSizeByTileSize * UnityEngine.Mathf.Sqrt(2);
			float l_tmp = mInverseGlobalTileSizeByTileSizeByViewAngle * UnityEngine.Mathf.Sqrt(2);
			return (l_GlobalTileSizeByTileSize * l_tmp)/ UnityEngine.Mathf.Sqrt((l_tmp*isodx*(l_tmp*isodx) + l_GlobalTileSizeByTileSize*isody*(l_GlobalTileSizeByTileSize*isody))) * serverLen;
		}

		public UnityEngine.Vector2 serverToIsoCoords(float x, float y)
		{
			return cartToIsoCoords((x/mGlobalTileSize * mTileSize),(y/mGlobalTileSize * mTileSize));
		}

		public void serverToIsoCoords(float x, float y,out UnityEngine.Vector2 ret)
		{
			// Gives the same result as the returning overload but uses the precomputed factors.
			ret.x = (x + y) * mInverseGlobalTileSizeByTileSize;
			ret.y = (y - x) * mInverseGlobalTileSizeByTileSizeByViewAngle;
		}

		public UnityEngine.Vector2 scaledCoord(float x, float y)
		{
			return new UnityEngine.Vector2((x/mGlobalTileSize) * mTileSize , (y/mGlobalTileSize) * mTileSize);
		}

		public UnityEngine.Vector2 isoToServerCoords(float x, float y)
		{
			UnityEngine.Vector2 cart = isoToCartCoords(x,y);
			cart.x = (cart.x/mTileSize) * mGlobalTileSize;
			cart.y = (cart.y/mTileSize) * mGlobalTileSize;

			return cart;
		}

		public void isoToServerCoord(float x, float y,out UnityEngine.Vector2 ret)
		{
			isoToCartCoords(x,y,out ret);
			ret.x = (ret.x/mTileSize) * mGlobalTileSize;
			ret.y = (ret.y/mTileSize) * mGlobalTileSize;
		}

		const float SQRT2 = 1.4142135f;
		public UnityEngine.Matrix4x4 getIsoMatrix()
		{
			// Scales x by sqrt2 times tileSize over mGlobalTileSize, and y by the same amount
			// times the view sine.
			return UnityEngine.Matrix4x4.Scale(new UnityEngine.Vector3(1f * (SQRT2 * (mTileSize/mGlobalTileSize)), mViewAngle * SQRT2 *(mTileSize/mGlobalTileSize),1.0f));
		}
	}
}
