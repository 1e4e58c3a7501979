//
//		Defines a word game board.
//
using System;

using UnityEngine;

namespace Elements
{
	public class Board : IBoardProxy, ILoggable
	{
		////////////////////////////////////////////////////////////
		//
		//		Constructors
		//
		////////////////////////////////////////////////////////////
		public Board()
		{
			InitNullBoardSquares();
			CreateBoardSquares();
		}

		public Board(IBoardProxy rhs)
		{
			// The cast fails for any IBoardProxy that is not a Board. The copy constructor gets
			// its own BoardSquare objects, while CopyFrom shares them with the source.
			Copy((Board)rhs, true);
		}

		protected Board(Board rhs)
		{
			Copy(rhs);
		}

		////////////////////////////////////////////////////////////
		//
		//		Operators
		//
		////////////////////////////////////////////////////////////
		public Board CopyFrom(IBoardProxy rhs)
		{
			if(this != rhs)
			{
				Copy((Board)rhs);
			}

			return this;
		}

		////////////////////////////////////////////////////////////
		//
		//		GetTile
		//
		//		Returns the Tile at position.
		//		Position is stored as a Point2D, which allow negative values.
		//		If the position is outside the playable field, returns null.
		//
		////////////////////////////////////////////////////////////
		public Tile GetTile(Utils.Point position)
		{
			int x = position.X;
			int y = position.Y;

			if((x < 0) || (y < 0) || (x >= LangGlobals.BoardSize) || (y >= LangGlobals.BoardSize))
			{
				return null;
			}

			return _boardSquares[x,y].Tile;
		}

		////////////////////////////////////////////////////////////
		//
		//		GetTileProxy
		//
		//		Same as GetTile(), but returns an ITileProxy.
		//		
		////////////////////////////////////////////////////////////
		public ITileProxy GetTileProxy(Utils.Point position)
		{
			return GetTile(position) as ITileProxy;
		}

		////////////////////////////////////////////////////////////
		//
		//		SetTileOnBoard()
		//
		////////////////////////////////////////////////////////////
		public void SetTileOnBoard(Tile tile, Utils.Point position)
		{
			int x = position.X;
			int y = position.Y;
			
			if((x >= LangGlobals.BoardSize)
				|| (y >= LangGlobals.BoardSize)
				|| (x < 0) || (y < 0))
			{
				if(this.IsLogEnabled()) { this.LogError("SetTileOnBoard: invalid position."); }
			}
			else
			{
				_boardSquares[x,y].Tile = tile; 
			}
		}

		////////////////////////////////////////////////////////////
		//
		//		GetBoardSquare
		//
		//		Returns the BoardSquare object at position.
		//		Can not return null.
		//		Throws an exception if position is invalid.
		//
		////////////////////////////////////////////////////////////
		public BoardSquare GetBoardSquare(Utils.Point position)
		{
			int x = position.X;
			int y = position.Y;
		
			if((x >= LangGlobals.BoardSize)
				|| (y >= LangGlobals.BoardSize)
				|| (x < 0) || (y < 0))
			{
				if(this.IsLogEnabled()) { this.LogError("GetBoardSquare: invalid position."); }
				throw new SquareOutOfRangeException("GetBoardSquare: invalid position.");
			}
			
			return _boardSquares[x,y];
		}

		////////////////////////////////////////////////////////////
		//
		//		GetBoardSquareProxy
		//
		//		Same as GetBoardSquare(), but returns an IBoardSquareProxy.
		//
		////////////////////////////////////////////////////////////
		public IBoardSquareProxy GetBoardSquareProxy(Utils.Point position)
		{
			return GetBoardSquare(position);
		}

		////////////////////////////////////////////////////////////
		//
		//		GetBoardRepresentation
		//
		//		Returns the BoardRepresentation.
		//
		////////////////////////////////////////////////////////////
		public BoardRepresentation GetBoardRepresentation()
		{
			return _boardRepresentation;
		}
	
		////////////////////////////////////////////////////////////
		//
		//		GetPosition
		//
		//		Returns the current position of the tile with specified
		//		id. If the tile is not on the board, returns the default point.
		//
		////////////////////////////////////////////////////////////
		public Utils.Point GetPosition(int tileId)
		{
			for(int i = 0; i < LangGlobals.BoardSize; i++)
			{
				for(int j = 0; j < LangGlobals.BoardSize; j++)
				{
					Tile tile = _boardSquares[i,j].Tile;
					
					if((tile != null) && (tile.Id == tileId))
					{
						return new Utils.Point(i, j);
					}
				}
			}
			
			// The default point is (0,0), which is also a real square, so callers cannot tell a
			// missing tile from a tile at the corner.
			return default(Utils.Point);				
		}
		
		////////////////////////////////////////////////////////////
		//
		//		HasTileAt
		//
		//		Returns true if there is a tile at the given position.
		//
		////////////////////////////////////////////////////////////
		public bool HasTileAt(Utils.Point position)
		{
			int x = position.X;
			int y = position.Y;
			
			if((x >= LangGlobals.BoardSize)
				|| (y >= LangGlobals.BoardSize)
				|| (x < 0) || (y < 0))
			{
				return false;
			}
			else
			{
				return (_boardSquares[x,y].Tile != null);
			}
		}
		
		////////////////////////////////////////////////////////////
		//
		//		Protected
		//
		////////////////////////////////////////////////////////////
		protected BoardRepresentation _boardRepresentation;
		protected BoardSquare[,] _boardSquares = new BoardSquare[LangGlobals.BoardSize, LangGlobals.BoardSize];

		protected void InitNullBoardSquares()
		{
			for(int i = 0; i < LangGlobals.BoardSize; ++i)
			{
				for(int j = 0; j < LangGlobals.BoardSize; ++j)
				{
					_boardSquares[i,j] = null;
				}
			}
		}

		protected void CreateBoardSquares()
		{
			// Indices are row-major over the 15x15 board: index 36 gives x = 36 / 15 = 2 and y =
			// 36 % 15 = 6.
			CreateSquareSub(SquareType.squareDoubleLetter,
				3,
				11,
				36,
				38,
				45,
				52,
				59,
				92,
				96,
				98,
				102,
				108,
				116,
				122,
				126,
				128,
				132,
				165,
				172,
				179,
				186,
				188,
				213,
				221);

			CreateSquareSub(SquareType.squareTripleLetter,
				20,
				24,
				76,
				80,
				84,
				88,
				136,
				140,
				144,
				148,
				200,
				204);

			CreateSquareSub(SquareType.squareDoubleWord,
				16,
				28,
				32,
				42,
				48,
				56,
				64,
				70,
				112,
				154,
				160,
				168,
				176,
				182,
				192,
				196,
				208);

			CreateSquareSub(SquareType.squareTripleWord,
				0,
				7,
				14,
				105,
				119,
				210,
				217,
				224);

			// Must run last, because SetSquareType ignores squares that have already been created.
			FillEmptySquares(SquareType.squareNormal);
		}

		protected void FillEmptySquares(SquareType squareType)
		{
			for(int i = 0; i < LangGlobals.BoardSize; ++i)
			{
				for(int j = 0; j < LangGlobals.BoardSize; ++j)
				{
					if(_boardSquares[i,j] == null)
					{
						_boardSquares[i,j] = new BoardSquare(i, j, squareType);
					}
				}
			}
		}

		protected void CreateSquareSub(SquareType squareType, params int[] bonusSquares)
		{
			for(int i = 0; i < bonusSquares.Length; ++i)
			{
				SetSquareType(bonusSquares[i], squareType);
			}
		}
		
		protected void SetSquareType(int squareIndex, SquareType squareType)
		{
			int x = squareIndex / LangGlobals.BoardSize;
			int y = squareIndex % LangGlobals.BoardSize;
			
			// The first type assigned to a square wins, so a later duplicate index is ignored.
			if(_boardSquares[x, y] == null)
			{
				_boardSquares[x, y] = new BoardSquare(x, y, squareType);
			}
		}

		////////////////////////////////////////////////////////////
		//
		//		Copy
		//
		//		Used to copy a Board object.
		//
		//			Params:
		//				rhs: the Board to copy.
		//				calledFromConstructor: true if Copy() is called
		//					from the copy-constructor, false otherwise.
		//					Used to copy each BoardSquare only when this object
		//					is from the copy-constructor.
		//
		////////////////////////////////////////////////////////////
		protected void Copy(Board rhs, bool calledFromConstructor = false)
		{
			_boardRepresentation = rhs._boardRepresentation;

			for(int i = 0; i < LangGlobals.BoardSize; ++i)
			{
				for(int j = 0; j < LangGlobals.BoardSize; ++j)
				{
					BoardSquare sq = rhs._boardSquares[i,j];

					if(calledFromConstructor && (sq != null))
					{
						_boardSquares[i,j] = new BoardSquare(sq);
					}
					else
					{
						// Squares are shared with the source, so changes to tiles on this board
						// show on both boards.
						_boardSquares[i,j] = sq;
					}
				}
			}
		}
		
		[Serializable]
		public class SquareOutOfRangeException : Exception
		{
			public SquareOutOfRangeException() {}
			public SquareOutOfRangeException(string message) : base(message) {}
			public SquareOutOfRangeException(string message, Exception inner) : base(message, inner) {}
			protected SquareOutOfRangeException(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		}
	} // End Class Board
} // End namespace Elements
