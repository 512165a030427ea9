#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
// Registers: [0].x xDesaturate, [1].x xInvert, [2].x xColorPercent, [3].x xBlendMode,
// [4] xColor, [5].x xAlpha. Blend modes (BlendModes.cs): 0 Normal, 8 ColorBurn, 10 Lightness (lighten).
uniform vec4 ps_uniforms_vec4[6];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	vec3 rgb = c.a > 0.0 ? c.rgb / c.a : c.rgb;
	if (ps_uniforms_vec4[0].x != 0.0) rgb = vec3(dot(rgb, vec3(0.299, 0.587, 0.114)));
	vec3 col = ps_uniforms_vec4[4].rgb;
	int mode = int(ps_uniforms_vec4[3].x + 0.5);
	if (mode == 8) col = 1.0 - min((1.0 - rgb) / max(col, 0.0001), 1.0);
	else if (mode == 10) col = max(rgb, col);
	rgb = mix(rgb, col, ps_uniforms_vec4[2].x);
	if (ps_uniforms_vec4[1].x != 0.0) rgb = 1.0 - rgb;
	float a = c.a * ps_uniforms_vec4[5].x;
	gl_FragColor = vec4(rgb * a, a);
}
