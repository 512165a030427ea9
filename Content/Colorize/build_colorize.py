#!/usr/bin/env python3
"""Writes Colorize.xnb (MonoGame 3.8.3 DesktopGL, MGFX version 10, OpenGL) from Colorize.glsl and
GrayScale.glsl, because mgfxc needs wine.
Run: python3 Content/Colorize/build_colorize.py"""
import os, struct

HERE = os.path.dirname(os.path.abspath(__file__))
READER = 'Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null'


def s(text):  # .NET BinaryWriter string: 7-bit length, then UTF-8 (all names here are < 128 bytes)
    b = text.encode()
    return bytes([len(b)]) + b


def i32(n):
    return struct.pack('<i', n)


def fnv_hash(data):  # MonoGame Hash.ComputeHash, signed 32-bit arithmetic
    def w(n):
        return (n + 2**31) % 2**32 - 2**31
    h = w(2166136261)
    for b in data:
        h = w((h ^ b) * 16777619)
    h = w(h + (h << 13)); h ^= h >> 7
    h = w(h + (h << 3)); h ^= h >> 17
    h = w(h + (h << 5))
    return h


def shader(name):  # pixel shader: GLSL, one sampler ps_s0 bound to parameter 6 (Texture), cbuffer 0
    code = open(os.path.join(HERE, name), 'rb').read()
    return b'\0' + i32(len(code)) + code + b'\1' + b'\0\0\0\0' + s('ps_s0') + b'\6' + b'\1\0' + b'\0'


def param(cls, typ, name, rows, cols, default):  # no annotations, elements or struct members
    out = bytes([cls, typ]) + s(name) + s('') + i32(0) + bytes([rows, cols]) + i32(0) + i32(0)
    return out + b''.join(struct.pack('<f', v) for v in default)


def technique(name, ps):
    return s(name) + i32(0) + i32(1) + s('P0') + i32(0) + i32(-1) + i32(ps) + b'\0\0\0'


params = [(0, 1, 'xDesaturate', 1, 1, [0]), (0, 1, 'xInvert', 1, 1, [0]), (0, 3, 'xColorPercent', 1, 1, [0]),
          (0, 2, 'xBlendMode', 1, 1, [0]), (1, 3, 'xColor', 1, 4, [1, 1, 1, 1]), (0, 3, 'xAlpha', 1, 1, [1]),
          (3, 7, 'Texture', 0, 0, [])]
body = (i32(1) + s('ps_uniforms_vec4') + struct.pack('<h', 96) + i32(6)
        + b''.join(i32(k) + struct.pack('<H', 16 * k) for k in range(6))
        + i32(2) + shader('Colorize.glsl') + shader('GrayScale.glsl')
        + i32(len(params)) + b''.join(param(*p) for p in params)
        + i32(2) + technique('Colorize', 0) + technique('GrayScale', 1))
mgfx = b'MGFX' + bytes([10, 0]) + i32(fnv_hash(body)) + body + b'MGFX'
payload = b'\1' + s(READER) + i32(0) + b'\0' + b'\1' + i32(len(mgfx)) + mgfx
xnb = b'XNBd\5\0' + i32(10 + len(payload)) + payload
open(os.path.join(HERE, 'Colorize.xnb'), 'wb').write(xnb)
