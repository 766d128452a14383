Shader "Hidden/ScreenFadeInOutShader"
{
    // Blends the screen (_MainTex) toward _FadeTex (offset on u) tinted by _FadeColor, by _FadeRatio.
    Properties
    {
        _MainTex ("Screen", 2D) = "white" {}
        _FadeTex ("Fade Texture", 2D) = "white" {}
        _FadeColor ("Fade Color", Color) = (1,1,1,1)
        _FadeRatio ("Fade Ratio", Range(0,1)) = 0
    }
    SubShader
    {
        ZTest Always Cull Off ZWrite Off
        Pass { }
    }
}
