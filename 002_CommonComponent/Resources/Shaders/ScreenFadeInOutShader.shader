Shader "Hidden/ScreenFadeInOutShader" { }
