#!/usr/bin/env python3
"""Writes the game's placeholder content into src/Content: flat-colour XNB textures and an XACT
settings file, wave bank and sound bank whose cues all play one second of silence.
Run it from anywhere: python3 tools/make_content.py"""
import os
import struct

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "Content")

# name: (width, height, RGBA colour)
TEXTURES = {
    "title": (1280, 720, (20, 30, 60, 255)),
    "hud": (1280, 96, (40, 40, 48, 255)),
    "rink1": (2048, 1024, (225, 235, 245, 255)),
    "rink2": (2048, 1024, (190, 205, 230, 255)),
    "font": (1024, 888, (255, 255, 255, 255)),
    "player1": (60, 60, (40, 80, 220, 255)),
    "player2": (60, 60, (240, 200, 30, 255)),
    "skate": (64, 512, (70, 70, 70, 255)),
    "goalie1": (100, 100, (20, 40, 140, 255)),
    "goalie2": (100, 100, (190, 140, 0, 255)),
    "puck": (16, 16, (10, 10, 10, 255)),
}

CUES = ["menusong", "gamesong", "goal", "whistle", "horn", "shot", "hit", "board", "border", "post",
        "pads", "menumove", "menudeny", "cmt_intro", "cmt_goal", "cmt_save", "cmt_shoot", "cmt_pass",
        "cmt_fin", "cmt_swe", "cmt_tie", "cmt_finwin", "cmt_swewin", "cmt_overtime", "cmt_gl0",
        "cmt_gl1"] + ["cmt_pl%d" % i for i in range(8)] + ["cmt_%d" % i for i in range(11)]

WAVE_BANK = b"Wave Bank"
RATE = 22050
SILENCE = bytes(RATE * 2)  # one second, 16-bit mono
ZERO_DB = 0xB4  # XACT's volume byte for 0 dB


def u8(v): return struct.pack("<B", v)
def u16(v): return struct.pack("<H", v)
def u32(v): return struct.pack("<I", v)
def f32(v): return struct.pack("<f", v)
def name64(s): return s.ljust(64, b"\0")


def texture(width, height, rgba):
    reader = b"Microsoft.Xna.Framework.Content.Texture2DReader"
    body = (u8(1) + u8(len(reader)) + reader + u32(0) + u8(0) + u8(1)  # readers, shared, object
            + u32(0) + u32(width) + u32(height) + u32(1)  # SurfaceFormat.Color, one level
            + u32(width * height * 4) + bytes(rgba) * (width * height))
    return b"XNBd" + u8(5) + u8(0) + u32(10 + len(body)) + body


def settings():
    cats_offset = 77
    category = u8(0xFF) + u16(0) + u16(0) + u8(0) + u16(0) + u8(ZERO_DB) + u8(0x02)  # no instance limit
    vars_offset = cats_offset + len(category)
    variable = u8(0x05) + f32(0) + f32(0) + f32(1000)  # public cue-instance variable
    cat_names_offset = vars_offset + len(variable)
    cat_names = b"Default\0"
    var_names_offset = cat_names_offset + len(cat_names)
    header = (b"XGSF" + u16(0) + u16(42) + u16(0) + u32(0) + u32(0) + u8(3)
              + u16(1) + u16(1) + u16(0) + u16(0) + u16(0) + u16(0) + u16(0)  # cats, vars, rpc, dsp
              + u32(cats_offset) + u32(vars_offset) + u32(0) + u32(0) + u32(0) + u32(0)
              + u32(cat_names_offset) + u32(var_names_offset) + u32(0) + u32(0) + u32(0))
    assert len(header) == cats_offset
    return header + category + variable + cat_names + b"Volume\0"


def wave_bank():
    data_offset, meta_offset, wave_offset = 52, 148, 172
    header = (b"WBND" + u32(46) + u32(44) + u32(data_offset) + u32(96) + u32(meta_offset) + u32(24)
              + u32(0) + u32(0) + u32(0) + u32(0) + u32(wave_offset) + u32(len(SILENCE)))
    data = u32(0) + u32(1) + name64(WAVE_BANK) + u32(24) + u32(64) + u32(4) + u32(0) + bytes(8)
    pcm_format = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, 16-bit
    entry = u32((RATE << 4) & 0xFFFFFFFF) + u32(pcm_format) + u32(0) + u32(len(SILENCE)) + u32(0) + u32(0)
    assert len(header) == data_offset and data_offset + len(data) == meta_offset
    return header + data + entry + SILENCE


def sound_bank():
    names = b"\0".join(c.encode() for c in CUES) + b"\0"
    bank_names_offset = 74 + 64
    names_offset = bank_names_offset + 64
    cues_offset = names_offset + len(names)
    sound_offset = cues_offset + 5 * len(CUES)
    header = (b"SDBK" + u16(0) + u16(43) + u16(0) + u32(0) + u32(0) + u8(1)
              + u16(len(CUES)) + u16(0) + u16(0) + u16(len(CUES)) + u8(1) + u16(1) + u16(len(names)) + u16(0)
              + u32(cues_offset) + u32(0) + u32(names_offset) + u32(0) + u32(0) + u32(0)
              + u32(bank_names_offset) + u32(0) + u32(0) + u32(sound_offset))
    assert len(header) == 74
    simple_cues = b"".join(u8(0) + u32(sound_offset) for _ in CUES)
    # A simple sound in category 0 at 0 dB playing track 0 of wave bank 0.
    sound = u8(0) + u16(0) + u8(ZERO_DB) + u16(0) + u8(0) + u16(0) + u16(0) + u8(0)
    return header + name64(b"Sound Bank") + name64(WAVE_BANK) + names + simple_cues + sound


def write(name, data):
    with open(os.path.join(OUT, name), "wb") as f:
        f.write(data)


if __name__ == "__main__":
    os.makedirs(OUT, exist_ok=True)
    for name, (width, height, rgba) in TEXTURES.items():
        write(name + ".xnb", texture(width, height, rgba))
    write("madstick.xgs", settings())
    write("Wave Bank.xwb", wave_bank())
    write("Sound Bank.xsb", sound_bank())
