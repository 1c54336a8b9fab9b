using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A cell of the hex grid. Row 0 is the top and rows grow downward; odd rows sit half a cell to
	/// the right of even ones. It is kept in axial coordinates, so directions can be added to any
	/// cell whatever its row parity, and is read out as column and row.
	/// </summary>
	public struct VectorHex : IEquatable<VectorHex>
	{
		public const int c_NEIGHBOR_COUNT = 6;

		public static readonly VectorHex UpLeft = Axial(0, -1);
		public static readonly VectorHex UpRight = Axial(1, -1);
		public static readonly VectorHex Right = Axial(1, 0);
		public static readonly VectorHex DownRight = Axial(0, 1);
		public static readonly VectorHex DownLeft = Axial(-1, 1);
		public static readonly VectorHex Left = Axial(-1, 0);

		static readonly VectorHex[] s_directions = { UpLeft, UpRight, Right, DownRight, DownLeft, Left };

		private readonly int m_q;
		private readonly int m_r;

		public VectorHex(int col, int row)
		{
			m_q = col - (row - (row & 1)) / 2;
			m_r = row;
		}

		public VectorHex(VectorHex other)
		{
			m_q = other.m_q;
			m_r = other.m_r;
		}

		private VectorHex(int q, int r, bool axial)
		{
			m_q = q;
			m_r = r;
		}

		private static VectorHex Axial(int q, int r)
		{
			return new VectorHex(q, r, true);
		}

		public static VectorHex FromColumnRowCoordinates(int col, int row)
		{
			return new VectorHex(col, row);
		}

		public int col { get { return m_q + (m_r - (m_r & 1)) / 2; } }

		public int row { get { return m_r; } }

		/// <summary>Fills the six entries with the neighbours, clockwise from up-left.</summary>
		public static void GetNeighborsNonAlloc(VectorHex origin, VectorHex[] neighbors)
		{
			for (int i = 0; i < c_NEIGHBOR_COUNT; i++)
			{
				neighbors[i] = origin + s_directions[i];
			}
		}

		public void GetNeighborsNonAlloc(VectorHex[] neighbors)
		{
			GetNeighborsNonAlloc(this, neighbors);
		}

		public bool IsNeighbor(VectorHex other)
		{
			return Distance(this, other) == 1;
		}

		/// <summary>Every cell at most radius steps away, this one included.</summary>
		public VectorHex[] GetInRange(int radius)
		{
			var cells = new System.Collections.Generic.List<VectorHex>();
			for (int dq = -radius; dq <= radius; dq++)
			{
				for (int dr = Math.Max(-radius, -dq - radius); dr <= Math.Min(radius, -dq + radius); dr++)
				{
					cells.Add(Axial(m_q + dq, m_r + dr));
				}
			}
			return cells.ToArray();
		}

		/// <summary>The number of steps between two cells.</summary>
		public static int Distance(VectorHex a, VectorHex b)
		{
			int dq = a.m_q - b.m_q;
			int dr = a.m_r - b.m_r;
			return (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
		}

		public static VectorHex operator +(VectorHex a, VectorHex b)
		{
			return Axial(a.m_q + b.m_q, a.m_r + b.m_r);
		}

		public static bool operator ==(VectorHex a, VectorHex b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(VectorHex a, VectorHex b)
		{
			return !a.Equals(b);
		}

		public bool Equals(VectorHex other)
		{
			return m_q == other.m_q && m_r == other.m_r;
		}

		public override bool Equals(object obj)
		{
			return obj is VectorHex && Equals((VectorHex)obj);
		}

		public override int GetHashCode()
		{
			return m_q * 397 ^ m_r;
		}

		public override string ToString()
		{
			return "(" + col + ", " + row + ")";
		}
	}
}
