Shader "Demo/Unlit"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "white" {}
    }
    SubShader
    {
        Tags { "Queue" = "Geometry" }
        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            struct v2f
            {
                float4 pos : SV_POSITION;
                float2 uv : TEXCOORD0;
            };

            sampler2D _MainTex;

            v2f vert (float4 vertex : POSITION)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(vertex);
                o.uv = float2(0, 0);
                return o;
            }

            fixed4 frag (v2f i) : SV_Target
            {
                float d = dot(i.uv, i.uv);
                float4 c = lerp(tex2D(_MainTex, i.uv), d, _Time.y);
                return c;
            }
            ENDCG
        }
    }
}
