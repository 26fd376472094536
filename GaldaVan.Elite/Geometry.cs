using System;

namespace GaldaVan.Geometry
{
  /// <summary>
  /// A position in space, in light years.
  /// </summary>
  public struct Vector3
  {
    public float X;
    public float Y;
    public float Z;

    /// <summary>
    /// An unknown position: every comparison with it is false, so no sphere or capsule holds it.
    /// </summary>
    public static readonly Vector3 NaN = new Vector3(float.NaN, float.NaN, float.NaN);

    public Vector3(float x, float y, float z)
    {
      X = x;
      Y = y;
      Z = z;
    }

    public static Vector3 operator -(Vector3 a, Vector3 b)
    {
      return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public float LengthSquared()
    {
      return X * X + Y * Y + Z * Z;
    }

    public float Length()
    {
      return (float)Math.Sqrt(LengthSquared());
    }
  }

  public struct Sphere
  {
    public Vector3 Center;
    public float Radius;

    public Sphere(Vector3 center, float radius)
    {
      Center = center;
      Radius = radius;
    }

    public bool Contains(Vector3 point)
    {
      return (point - Center).LengthSquared() <= Radius * Radius;
    }
  }

  /// <summary>
  /// Every point within Radius of the segment from Start to End.
  /// </summary>
  public struct Capsule
  {
    public Vector3 Start;
    public Vector3 End;
    public float Radius;

    public Capsule(Vector3 start, Vector3 end, float radius)
    {
      Start = start;
      End = end;
      Radius = radius;
    }

    public bool Contains(Vector3 point)
    {
      Vector3 axis = End - Start;
      Vector3 offset = point - Start;
      float lengthSquared = axis.LengthSquared();
      // The point's projection onto the axis, clamped to the segment.
      float t = lengthSquared > 0 ? (offset.X * axis.X + offset.Y * axis.Y + offset.Z * axis.Z) / lengthSquared : 0;
      t = Math.Max(0, Math.Min(1, t));
      Vector3 closest = new Vector3(Start.X + t * axis.X, Start.Y + t * axis.Y, Start.Z + t * axis.Z);
      return (point - closest).LengthSquared() <= Radius * Radius;
    }
  }
}
