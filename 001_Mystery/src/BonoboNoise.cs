/// <summary>
/// Computes 3D simplex noise and its analytic gradient on the CPU, written with HLSL-style vector
/// types. The input is skewed onto a tetrahedral grid, and the four surrounding corners are hashed
/// with a polynomial permutation kept modulo 289. Each hash picks a normalized gradient, and the
/// corners' falloff-weighted contributions are summed and scaled by 42.
/// </summary>
public class BonoboNoise {
	
	static float3 mod289(float3 x) {
		// Reduces into [0, 289) by floor division; e.g. 300 becomes 300 - 1 * 289 = 11.
		return x - HLSL.floor(x * (1.0f / 289.0f)) * 289.0f;
	}
	
	static float4 mod289(float4 x) {
        return x - HLSL.floor(x * (1.0f / 289.0f)) * 289.0f;
	}
	
	static float4 permute(float4 x) {
	     // Hash step: (34x + 1)x reduced modulo 289.
	     return mod289((x * 34.0f + 1.0f) * x);
	}

	static float4 taylorInvSqrt(float4 r) {
	  // Linear approximation of 1/sqrt(r) around r = 0.7, where it gives about 1.195, as
	  // 1/sqrt(0.7) does.
	  return 1.79284291400159f - 0.85373472095314f * r;
	}
		
	public static float snoise(float3 v, out float3 gradient)
	{
		float2 C = new float2(1.0f/6.0f, 1.0f/3.0f);
		float4 D = new float4(0.0f, 0.5f, 1.0f, 2.0f);

		// First corner
		float3 i  = HLSL.floor(v + HLSL.dot(v, C.yyy) );
		// Unskews the cell origin back to input space, so x0 is the offset from the first corner.
		float3 x0 = v - i + HLSL.dot(i, C.xxx) ;

		// Other corners
		float3 g = HLSL.step(x0.yzx, x0.xyz);
		float3 l = 1.0f - g;
		// Orders x0's components to pick the two middle corners; e.g. x0 = (0.5, 0.3, 0.1) gives g
		// = (1, 1, 0), i1 = (1, 0, 0) and i2 = (1, 1, 0), stepping along the largest axis first.
		float3 i1 = HLSL.min( g.xyz, l.zxy );
		float3 i2 = HLSL.max( g.xyz, l.zxy );

		float3 x1 = x0 - i1 + C.xxx;
		float3 x2 = x0 - i2 + C.yyy; // 2.0*C.x = 1/3 = C.y
		float3 x3 = x0 - D.yyy;      // -1.0+3.0*C.x = -0.5 = -D.y

		// Permutations
		i = mod289(i); 
		float4 p = permute( permute( permute(
			         i.z + new float4(0.0f, i1.z, i2.z, 1.0f ))
			       + i.y + new float4(0.0f, i1.y, i2.y, 1.0f )) 
			       + i.x + new float4(0.0f, i1.x, i2.x, 1.0f ));
				
		// Gradients: 7x7 points over a square, mapped onto an octahedron.
		// The ring size 17*17 = 289 is close to a multiple of 49 (49*6 = 294)
		float n_ = 0.142857142857f; // 1.0f/7.0f
		float3  ns = n_ * D.wyz - D.xzx;

		float4 j = p - 49.0f * HLSL.floor(p * ns.z * ns.z); //  mod(p,7*7)

		float4 x_ = HLSL.floor(j * ns.z);
		float4 y_ = HLSL.floor(j - 7.0f * x_);    // mod(j,N)

		float4 x = x_ *ns.x + ns.yyyy;
		float4 y = y_ *ns.x + ns.yyyy;
		float4 h = 1.0f - HLSL.abs(x) - HLSL.abs(y);

		float4 b0 = new float4(x.xy, y.xy);
		float4 b1 = new float4(x.zw, y.zw);

		float4 s0 = HLSL.floor (b0) * 2.0f + 1.0f;
		float4 s1 = HLSL.floor (b1) * 2.0f + 1.0f;
		float4 sh = -HLSL.step(h, new float4(0.0f, 0.0f, 0.0f, 0.0f));

		float4 a0 = b0.xzyw + s0.xzyw * sh.xxyy ;
		float4 a1 = b1.xzyw + s1.xzyw * sh.zzww ;

		float3 p0 = new float3(a0.xy, h.x);
		float3 p1 = new float3(a0.zw, h.y);
		float3 p2 = new float3(a1.xy, h.z);
		float3 p3 = new float3(a1.zw, h.w);

		//Normalise gradients
		float4 norm = taylorInvSqrt(new float4(HLSL.dot(p0, p0), HLSL.dot(p1, p1), HLSL.dot(p2, p2), HLSL.dot(p3, p3)));
		p0 *= norm.x;
		p1 *= norm.y;
		p2 *= norm.z;
		p3 *= norm.w;

		// Mix final noise value
		float4 m = HLSL.max(0.6f - new float4(HLSL.dot(x0, x0), HLSL.dot(x1, x1), HLSL.dot(x2, x2), HLSL.dot(x3, x3)), new float4(0.0f, 0.0f, 0.0f, 0.0f));
		// Each corner's falloff m = max(0.6 - |x|², 0) is zero once its squared distance reaches
		// 0.6, so only nearby corners contribute, weighted by m^4.
		float4 m2 = m * m;
		float4 m4 = m2 * m2;
		float4 pdotx = new float4(HLSL.dot(p0, x0), HLSL.dot(p1, x1), HLSL.dot(p2, x2), HLSL.dot(p3, x3));

		// Determine noise gradient
		float4 temp = m2 * m * pdotx;
		// Derivative of m^4 (p·x): the falloff term gives -8 m^3 (p·x) x and the linear term adds
		// m^4 p.
		gradient = -8.0f * (temp.x * x0 + temp.y * x1 + temp.z * x2 + temp.w * x3);
		gradient += m4.x * p0 + m4.y * p1 + m4.z * p2 + m4.w * p3;
		gradient *= 42.0f;

		return 42.0f * HLSL.dot(m4, pdotx);
	}

	public static float snoise(float3 p)
	{
		// The initial value is overwritten through out and then discarded.
		float3 gradient = new float3(0.0f, 0.0f, 0.0f);
		return snoise(p, out gradient);
	}
}
