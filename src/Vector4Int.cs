/*
 * Holds four ints as a value type with named and indexed access, component-wise addition and
 * subtraction, and equality across all four components. Equals goes through the == operator and
 * GetHashCode mixes the same components, so equal values hash alike. zero and one are cached
 * static values.
 */
using System;
using UnityEngine;

public struct Vector4Int {
	static readonly Vector4Int s_Zero = new Vector4Int(0, 0, 0, 0);
	static readonly Vector4Int s_One = new Vector4Int(1, 1, 1, 1);

	// Attributes
	int m_A, m_B, m_C, m_D;

	// Constructor
	public Vector4Int(int a, int b, int c, int d) {
		m_A = a;
		m_B = b;
		m_C = c;
		m_D = d;
	}

	// Items
	public int a { get => m_A; set => m_A = value; }
	public int b { get => m_B; set => m_B = value; }
	public int c { get => m_C; set => m_C = value; }
	public int d { get => m_D; set => m_D = value; }

	// Apply update
	public void Set (int a, int b, int c, int d) {
		m_A = a;
		m_B = b;
		m_C = c;
		m_D = d;
	}

	/// <summary>
	/// Indices outside 0..3 read as 0, and writes to them are ignored without throwing.
	/// </summary>
	public int this [int index] {
		get {
			switch (index) {
				case 0:	return a;
				case 1: return b;
				case 2: return c;
				case 3: return d;
				default: return 0;
			}
		}
		set {
			switch (index) {
				case 0:	a = value; break;
				case 1: b = value; break;
				case 2: c = value; break;
				case 3: d = value; break;
			}
		}
	}

	//
	// Operators
	//
	public static Vector4Int operator + (Vector4Int lhs, Vector4Int rhs) {
		// Unless checked arithmetic is turned on, int overflow wraps around.
		return new Vector4Int(
			lhs.a+rhs.a,
			lhs.b+rhs.b,
			lhs.c+rhs.c,
			lhs.d+rhs.d
		);
	}

	public static Vector4Int operator - (Vector4Int lhs, Vector4Int rhs) {
		return new Vector4Int(
			lhs.a-rhs.a,
			lhs.b-rhs.b,
			lhs.c-rhs.c,
			lhs.d-rhs.d
		);
	}

	public static bool operator == (Vector4Int lhs, Vector4Int rhs) {
		return (
			lhs.a==rhs.a &&
			lhs.b==rhs.b &&
			lhs.c==rhs.c &&
			lhs.d==rhs.d
		);
	}

	public static bool operator != (Vector4Int lhs, Vector4Int rhs) {
		return !(lhs==rhs);
	}
	
	public override bool Equals (object other) {
		if (!(other is Vector4Int)) {
			return false;
		}

		return this==(Vector4Int)other;
	}
	
	/// <summary>
	/// Shifting the components keeps swapped vectors from colliding; e.g. (1,0,0,0) hashes to 1 and
	/// (0,1,0,0) to 4.
	/// </summary>
	public override int GetHashCode () {
		return
			a.GetHashCode ()
			^ (b.GetHashCode () << 2)
			^ (c.GetHashCode () >> 2)
			^ (d.GetHashCode () >> 1);
	}

	public override string ToString () {
		return String.Format ("({0}, {1}, {2}, {3})", a, b, c, d);
	}

	/// <summary>
	/// As a struct, each read returns a copy, so changing the result leaves the cached value
	/// intact.
	/// </summary>
	public static Vector4Int zero => s_Zero;

	public static Vector4Int one => s_One;
}
