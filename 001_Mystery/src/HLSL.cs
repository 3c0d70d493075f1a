// The shaders' vector maths on the CPU, so that height queries give what the GPU draws.

public struct float2 {
    public float x, y;

    public float2(float x, float y) { this.x = x; this.y = y; }

    /// <summary>
    /// Swizzles copy one component into each slot, as in shader code: for (2, 5), xxx is (2, 2, 2)
    /// and yyy is (5, 5, 5).
    /// </summary>
    public float3 xxx => new float3(x, x, x);
    public float3 yyy => new float3(y, y, y);

    /// <summary>
    /// Scales both components by the scalar.
    /// </summary>
    public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
}

public struct float3 {
    public float x, y, z;

    public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    /// <summary>
    /// Takes x and y from the float2 and z as given.
    /// </summary>
    public float3(float2 xy, float z) : this(xy.x, xy.y, z) { }

    /// <summary>
    /// Returns the struct by value, so it is a copy and changing it leaves the original as it was.
    /// </summary>
    public float3 xyz => this;
    /// <summary>
    /// These rotate the components: for (1, 2, 3), yzx is (2, 3, 1) and zxy is (3, 1, 2).
    /// </summary>
    public float3 yzx => new float3(y, z, x);
    public float3 zxy => new float3(z, x, y);
    /// <summary>
    /// Spreads y over all four slots of a float4.
    /// </summary>
    public float4 yyyy => new float4(y, y, y, y);

    public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
    /// <summary>
    /// The scalar is broadcast to each component, so 1 - (0.2, 0.5, 1) gives (0.8, 0.5, 0).
    /// </summary>
    public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
    public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);
    public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
    /// <summary>
    /// The scalar may stand on either side; this form calls the one above.
    /// </summary>
    public static float3 operator *(float a, float3 b) => b * a;
}

public struct float4 {
    public float x, y, z, w;

    public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    /// <summary>
    /// Packs the first float2 into x and y and the second into z and w.
    /// </summary>
    public float4(float2 xy, float2 zw) : this(xy.x, xy.y, zw.x, zw.y) { }

    public float2 xy => new float2(x, y);
    public float2 zw => new float2(z, w);
    public float3 yyy => new float3(y, y, y);
    public float3 wyz => new float3(w, y, z);
    public float3 xzx => new float3(x, z, x);
    /// <summary>
    /// For (1, 2, 3, 4), xzyw is (1, 3, 2, 4), xxyy is (1, 1, 2, 2) and zzww is (3, 3, 4, 4).
    /// </summary>
    public float4 xzyw => new float4(x, z, y, w);
    public float4 xxyy => new float4(x, x, y, y);
    public float4 zzww => new float4(z, z, w, w);

    public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);
    public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
    /// <summary>
    /// The product works per component, giving a float4 rather than a dot product.
    /// </summary>
    public static float4 operator *(float4 a, float4 b) => new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
    public static float4 operator +(float4 a, float b) => new float4(a.x + b, a.y + b, a.z + b, a.w + b);
    /// <summary>
    /// Scalar addition and multiplication work with the scalar on either side; the forms with the
    /// scalar first call the forms with it second.
    /// </summary>
    public static float4 operator +(float a, float4 b) => b + a;
    public static float4 operator -(float a, float4 b) => new float4(a - b.x, a - b.y, a - b.z, a - b.w);
    public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
    public static float4 operator *(float a, float4 b) => b * a;
}

/// <summary>
/// The shaders' intrinsic functions.
/// </summary>
public static class HLSL {
    /// <summary>
    /// Floors through double and casts back, rounding toward negative infinity, so -0.5 gives -1
    /// and 2.7 gives 2.
    /// </summary>
    static float F(float x) => (float)System.Math.Floor(x);
    /// <summary>
    /// A value exactly at the edge counts as reaching it: S(0.5, 0.5) is 1.
    /// </summary>
    static float S(float edge, float x) => x >= edge ? 1f : 0f;

    public static float floor(float x) => F(x);
    /// <summary>
    /// These apply the scalar floor to each component.
    /// </summary>
    public static float3 floor(float3 v) => new float3(F(v.x), F(v.y), F(v.z));
    public static float4 floor(float4 v) => new float4(F(v.x), F(v.y), F(v.z), F(v.w));

    public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    /// <summary>
    /// 1 where x reaches the edge, else 0.
    /// </summary>
    public static float3 step(float3 edge, float3 x) => new float3(S(edge.x, x.x), S(edge.y, x.y), S(edge.z, x.z));
    /// <summary>
    /// The float4 step is tested per component, like the float3 one.
    /// </summary>
    public static float4 step(float4 edge, float4 x) => new float4(S(edge.x, x.x), S(edge.y, x.y), S(edge.z, x.z), S(edge.w, x.w));

    public static float min(float a, float b) => System.Math.Min(a, b);
    public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
    public static float3 max(float3 a, float3 b) => new float3(System.Math.Max(a.x, b.x), System.Math.Max(a.y, b.y), System.Math.Max(a.z, b.z));
    /// <summary>
    /// Takes the larger of each pair of components independently.
    /// </summary>
    public static float4 max(float4 a, float4 b) => new float4(System.Math.Max(a.x, b.x), System.Math.Max(a.y, b.y), System.Math.Max(a.z, b.z), System.Math.Max(a.w, b.w));
    public static float4 abs(float4 v) => new float4(System.Math.Abs(v.x), System.Math.Abs(v.y), System.Math.Abs(v.z), System.Math.Abs(v.w));
    /// <summary>
    /// Goes through System.Math.Pow, so a negative base with a fractional exponent gives NaN.
    /// </summary>
    public static float pow(float x, float y) => (float)System.Math.Pow(x, y);

    /// <summary>
    /// Edges may be reversed for a falling ramp.
    /// </summary>
    public static float smoothstep(float edge0, float edge1, float x) => MathfUtils.Smoothstep(edge0, edge1, x);
}
