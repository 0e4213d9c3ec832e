#!/usr/bin/env python3
"""Writes the placeholder XACT audio of the game.

MonoGame's content builder cannot build XACT projects, so this script writes
the three XACT files that Audio/SoundWrapper.cs opens, next to itself:

  Multinvaders.xgs  global settings: the audio categories
  Multinvaders.xwb  wave bank: one short 16-bit mono PCM wave per cue
  Multinvaders.xsb  sound bank: the cues, each playing one wave

The layout is the one read by MonoGame 3.8.3 (Audio/Xact/AudioEngine.cs,
WaveBank.cs, SoundBank.cs, XactSound.cs, XactClip.cs). Fields MonoGame skips
(CRCs, timestamps, hash tables, ...) are written as zero.
Sound effects play a quiet tone; the two music cues loop forever in silence.

Usage: python3 make_xact.py
"""
import math
import os
import struct

HERE = os.path.dirname(os.path.abspath(__file__))
BANK_NAME = b"Multinvaders"   # the sound bank finds its wave bank by this name
RATE = 8000                   # samples per second
ZERO_DB = 0xB4                # XACT's one-byte volume encoding of 0 dB

# Categories; the first three are the ones every XACT project has.
CATEGORIES = ["Global", "Default", "Music", "SoundFx"]
MUSIC, SOUNDFX = 2, 3

# (cue name, category, tone frequency in Hz (0 = silence), seconds)
CUES = [
    ("select",          SOUNDFX, 880, 0.1),
    ("scroll",          SOUNDFX, 660, 0.1),
    ("fire",            SOUNDFX, 1320, 0.1),
    ("invfire",         SOUNDFX, 440, 0.1),
    ("wave",            SOUNDFX, 330, 0.1),
    ("explosion",       SOUNDFX, 110, 0.1),
    ("casualties",      SOUNDFX, 220, 0.1),
    ("victory",         SOUNDFX, 990, 0.2),
    ("defeat",          SOUNDFX, 165, 0.2),
    ("menuBackgrMusic", MUSIC, 0, 0.25),
    ("gameBackgrMusic", MUSIC, 0, 0.25),
]


def tone(freq, seconds):
    """16-bit mono PCM samples of a quiet sine tone (silence when freq is 0)."""
    count = int(RATE * seconds) & ~1          # even count: 4-byte aligned data
    return b"".join(struct.pack("<h", int(2000 * math.sin(2 * math.pi * freq * i / RATE)))
                    for i in range(count))


def write(name, data):
    with open(os.path.join(HERE, name), "wb") as f:
        f.write(data)
    print("wrote %s (%d bytes)" % (name, len(data)))


def make_xgs():
    header_size = 77
    cats_offset = header_size
    names_offset = cats_offset + 10 * len(CATEGORIES)
    header = struct.pack(
        "<4sHHHIIB" "HHHHHHH" "11I",
        b"XGSF", 46, 42, 0, 0, 0, 1,         # magic, tool version, format version (42), crc, time, platform
        len(CATEGORIES), 0, 0, 0, 0, 0, 0,   # categories, variables, ?, ?, RPC curves, DSP presets, DSP params
        cats_offset, 0, 0, 0, 0, 0,          # categories, variables, ?, category name index, ?, variable name index
        names_offset, 0, 0, 0, 0)            # category names, variable names, RPC, DSP presets, DSP params
    assert len(header) == header_size
    cats = b""
    for i, name in enumerate(CATEGORIES):
        parent = 0xFFFF if i == 0 else 0
        visibility = 0x2 | (0x1 if i == MUSIC else 0)   # public (+ background music)
        # max instances (0xFF = no limit), fade in ms, fade out ms, instance flags,
        # parent category, volume, visibility flags
        cats += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, parent, ZERO_DB, visibility)
    names = b"".join(n.encode() + b"\0" for n in CATEGORIES)
    return header + cats + names


def make_xwb(waves):
    header_size = 52      # magic, version, header version, 5 segments (offset, length)
    data_size = 96        # bank data segment
    meta_offset = header_size + data_size
    meta_size = 24 * len(waves)
    play_offset = meta_offset + meta_size
    meta, play = b"", b""
    for samples in waves:
        # mini wave format: PCM tag 0, 1 channel, rate, block align 2, 16-bit flag
        fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
        meta += struct.pack("<6I", (len(samples) // 2) << 4, fmt, len(play), len(samples), 0, 0)
        play += samples
    header = struct.pack("<4sII10I", b"WBND", 46, 44,
                         header_size, data_size,     # bank data
                         meta_offset, meta_size,     # entry metadata
                         0, 0,                       # seek tables (none)
                         0, 0,                       # entry names (none)
                         play_offset, len(play))     # wave data
    # flags (0 = in-memory bank), entry count, name, metadata entry size,
    # name entry size, alignment, compact format, build time (8 bytes)
    data = struct.pack("<II64sIIIIQ", 0, len(waves), BANK_NAME, 24, 64, 4, 0, 0)
    assert len(data) == data_size
    return header + data + meta + play


def make_xsb():
    header_size = 74 + 64                 # fixed fields + bank name
    bank_names_offset = header_size
    cues_offset = bank_names_offset + 64
    names_offset = cues_offset + 5 * len(CUES)
    names = b"".join(c[0].encode() + b"\0" for c in CUES)
    sounds_offset = names_offset + len(names)

    cues, sounds = b"", b""
    for track, (_, category, _, _) in enumerate(CUES):
        at = sounds_offset + len(sounds)
        cues += struct.pack("<BI", 0, at)                 # simple cue: flags, sound offset
        if category == SOUNDFX:
            # simple sound: flags, category, volume, pitch, priority, ?, track, wave bank
            sounds += struct.pack("<BHBhBHHB", 0, category, ZERO_DB, 0, 0, 0, track, 0)
        else:
            # complex sound with one clip whose only event plays the wave, looping forever
            events_offset = at + 10 + 9
            sounds += struct.pack("<BHBhBHB", 1, category, ZERO_DB, 0, 0, 0, 1)
            # clip: volume, event list offset, filter flags, filter frequency
            sounds += struct.pack("<BIHH", ZERO_DB, events_offset, 0, 0)
            # event list: count; event info (id 1 = play wave, time 0), random offset,
            # ?, flags, track, wave bank, loop count (255 = infinite), pan angle, pan arc
            sounds += struct.pack("<BIHBBHBBHH", 1, 1, 0, 0, 0, track, 0, 255, 0, 0)

    header = struct.pack(
        "<4sHHHIIB" "HHHHBHHH" "10I" "64s",
        b"SDBK", 46, 43, 0, 0, 0, 1,         # magic, tool version, format version (43), crc, time, platform
        len(CUES), 0, 0, len(CUES), 1, len(CUES), len(names), 0,
        # simple cues, complex cues, ?, total cues, wave banks, sounds, cue name bytes, ?
        cues_offset, 0, names_offset, 0, 0, 0,   # simple cues, complex cues, cue names, ?, variations, ?
        bank_names_offset, 0, 0, sounds_offset,  # wave bank names, cue name hash table, hash values, sounds
        BANK_NAME)
    assert len(header) == header_size
    return header + struct.pack("64s", BANK_NAME) + cues + names + sounds


if __name__ == "__main__":
    write("Multinvaders.xgs", make_xgs())
    write("Multinvaders.xwb", make_xwb([tone(freq, secs) for _, _, freq, secs in CUES]))
    write("Multinvaders.xsb", make_xsb())
