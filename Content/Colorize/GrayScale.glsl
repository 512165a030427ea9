#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
// Same registers as Colorize.glsl; uses only [5].x xAlpha.
uniform vec4 ps_uniforms_vec4[6];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	float a = c.a * ps_uniforms_vec4[5].x;
	float y = c.a > 0.0 ? dot(c.rgb / c.a, vec3(0.299, 0.587, 0.114)) : 0.0;
	gl_FragColor = vec4(y * a, y * a, y * a, a);
}
