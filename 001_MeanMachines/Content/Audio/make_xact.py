#!/usr/bin/env python3
"""Writes the placeholder XACT banks of Mean Machines, next to this script:

    SoundEffects.xgs   global settings: categories and variables (AudioEngine)
    Sounds.xsb         sound bank: one cue per sound name the game plays (SoundBank)
    Sounds.xwb         in-memory wave bank "Sounds": one short silent wave (WaveBank)

No tool on our machines builds XACT projects, so this script writes the binary
files the way MonoGame 3.8's AudioEngine, SoundBank and WaveBank read them at
run time. Standard library only; the output is byte-for-byte reproducible
(time stamps are zero), so the committed banks can be checked with --check.

    python3 make_xact.py          write the three files
    python3 make_xact.py --check  exit 1 if the committed files differ from what it would write

What the banks hold (the cues the code plays):
  * categories Global, Default (every sound is in it; AudioPlayer sets its
    volume) and Music, none with an instance limit;
  * the global variable SpeedOfSound and the cue-instance variables Distance,
    DopplerPitchScalar, OrientationAngle, NumCueInstances, AttackTime,
    ReleaseTime (Cue.Apply3D sets Distance and OrientationAngle, so they must
    exist) and Force (0..1, public, set with Cue.SetVariable);
  * one runtime parameter curve, Force -> volume (-12 dB at 0, 0 dB at 1),
    used by Thruster, Charge and ChargedBeam;
  * every cue is a simple cue (no cue instance limit, so Thruster can play
    8 times at once); its sound plays the one silent wave; Thruster and
    Charge are complex sounds whose play-wave event loops forever (loop
    count 255), every other sound plays the wave once.

Header fields that MonoGame does not read (CRCs, name hash tables and their
offsets, time stamps) are written as 0.
"""
import os
import struct
import sys

# Every cue the game plays (grep PlaySound in 001_MeanMachines/src and 002_Enumerates/src).
CUES = (
    ["Logo", "Pause", "Unpause", "MenuOpen", "Fail", "Clock", "Disconnect", "GetReady",
     "PlayerBoxOpen", "Warning", "Error", "ProductionExplosion", "RobotHandStart",
     "RobotHandFinish", "SheepZerg", "StatsIncrease", "Rank", "PressStart", "Achievement"]
    + ["Selfdestruct%d" % i for i in range(4)]
    + ["Thruster", "Charge", "WeaponCharged", "Laser", "ChargedBeam", "MissileLauncher", "Mine",
       "MineExplosion", "MissileExplosion", "Explosion", "NoAmmo", "Hit", "HitFlesh", "Absorb",
       "RocketPhase", "Ascend", "Fuel", "Ammo", "Armor", "Sheep", "SheepDie"]
    + ["Haha%d" % i for i in range(4)]
    + ["Threat%d" % i for i in range(5)]
)
LOOPING = {"Thruster", "Charge"}             # play until stopped
FORCE_CUES = {"Thruster", "Charge", "ChargedBeam"}  # their volume follows the variable Force

WAVE_BANK_NAME = "Sounds"
SOUND_BANK_NAME = "Sounds"
WAVE_NAME = "Silence"
SAMPLE_RATE = 22050
CHANNELS = 1
WAVE_SECONDS = 0.1

# name, maximum instances (255: no limit), parent index (0xFFFF: none), visibility flags
# (1: background music, 2: public)
CATEGORIES = [("Global", 255, 0xFFFF, 0x02), ("Default", 255, 0, 0x02), ("Music", 255, 0, 0x03)]
DEFAULT_CATEGORY = 1

# Variable flags: 1 public, 2 read-only, 4 cue instance (else global), 8 reserved.
FLT_MAX = 3.4028234663852886e38
VARIABLES = [  # name, flags, initial, minimum, maximum
    ("SpeedOfSound", 0x01 | 0x08, 343.5, 0.0, 1000000.0),
    ("Distance", 0x01 | 0x04 | 0x08, 0.0, 0.0, FLT_MAX),
    ("DopplerPitchScalar", 0x01 | 0x04 | 0x08, 1.0, 0.0, 4.0),
    ("OrientationAngle", 0x01 | 0x04 | 0x08, 0.0, -180.0, 180.0),
    ("NumCueInstances", 0x01 | 0x02 | 0x04 | 0x08, 0.0, 0.0, 1024.0),
    ("AttackTime", 0x01 | 0x04 | 0x08, 0.0, 0.0, 80000.0),
    ("ReleaseTime", 0x01 | 0x04 | 0x08, 0.0, 0.0, 80000.0),
    ("Force", 0x01 | 0x04, 0.0, 0.0, 1.0),
]

# Runtime parameter curves: variable, parameter (0 volume in 1/100 dB, 1 pitch, ...),
# points (position, value, type 0 = linear).
RPC_CURVES = [("Force", 0, [(0.0, -1200.0, 0), (1.0, 0.0, 0)])]
FORCE_CURVE = 0

TOOL_VERSION = 46      # XACT 3 (XNA 4.0)
XGS_VERSION = 42
XSB_VERSION = 43
XWB_VERSION = 46
XWB_HEADER_VERSION = 44
PLATFORM = 1           # Windows

# XACT stores volumes as a byte on a curve; 180 is 0 dB (0.03 dB, a gain of 1.004).
VOLUME_0DB = 180
LOOP_FOREVER = 255


class Blob:
    """A little-endian byte buffer with placeholders patched once an offset is known."""

    def __init__(self):
        self.data = bytearray()

    def pos(self):
        return len(self.data)

    def put(self, fmt, *values):
        at = len(self.data)
        self.data += struct.pack("<" + fmt, *values)
        return at

    def raw(self, data):
        at = len(self.data)
        self.data += data
        return at

    def patch(self, at, fmt, *values):
        struct.pack_into("<" + fmt, self.data, at, *values)

    def align(self, n):
        while len(self.data) % n:
            self.data.append(0)


def fixed(name, size):
    data = name.encode("ascii")
    assert len(data) < size, name
    return data + b"\0" * (size - len(data))


def make_xgs():
    """Global settings, as AudioEngine(string) reads them."""
    b = Blob()
    b.raw(b"XGSF")
    b.put("HHH", TOOL_VERSION, XGS_VERSION, 0)        # tool version, format version, crc
    b.put("II", 0, 0)                                  # last modified (FILETIME)
    b.put("B", PLATFORM)
    b.put("HH", len(CATEGORIES), len(VARIABLES))
    b.put("HH", 0, 0)                                  # unknown
    b.put("HHH", len(RPC_CURVES), 0, 0)                # curves, DSP presets, DSP parameters
    offsets = b.put("I" * 11, *([0] * 11))
    # cats, vars, ?, cat name index, ?, var name index, cat names, var names, rpc, dsp presets, dsp params

    cats_at = b.pos()
    for name, max_instances, parent, visibility in CATEGORIES:
        b.put("B", max_instances)
        b.put("HH", 0, 0)                              # fade in, fade out (ms)
        b.put("B", 0)                                  # crossfade type | max instance behaviour << 3
        b.put("H", parent)
        b.put("B", VOLUME_0DB)
        b.put("B", visibility)

    vars_at = b.pos()
    for name, flags, init, lo, hi in VARIABLES:
        b.put("Bfff", flags, init, lo, hi)

    cat_names_at = b.raw(b"".join(fixed(c[0], len(c[0]) + 1) for c in CATEGORIES))
    var_names_at = b.raw(b"".join(fixed(v[0], len(v[0]) + 1) for v in VARIABLES))

    var_index = {v[0]: i for i, v in enumerate(VARIABLES)}
    rpc_at = b.pos()
    curve_offsets = []
    for variable, parameter, points in RPC_CURVES:
        # a sound names a curve by this file offset
        curve_offsets.append(b.put("HBH", var_index[variable], len(points), parameter))
        for position, value, kind in points:
            b.put("ffB", position, value, kind)

    b.patch(offsets, "I" * 11, cats_at, vars_at, 0, 0, 0, 0, cat_names_at, var_names_at,
            rpc_at if RPC_CURVES else 0, 0, 0)
    return bytes(b.data), curve_offsets


def silent_wave():
    samples = int(SAMPLE_RATE * WAVE_SECONDS)
    return samples, bytes(samples * CHANNELS * 2)     # 16-bit PCM zeros


def make_xwb():
    """In-memory wave bank, as WaveBank(AudioEngine, string) reads it (format version >= 42)."""
    samples, pcm = silent_wave()
    entries = [(WAVE_NAME, samples, pcm)]
    alignment = 4

    b = Blob()
    b.raw(b"WBND")
    b.put("II", XWB_VERSION, XWB_HEADER_VERSION)
    segments = b.put("I" * 10, *([0] * 10))           # (offset, length) x 5

    bank_data_at = b.pos()
    flags = 0x00000000 | 0x00010000                     # in-memory bank, with entry names
    b.put("II", flags, len(entries))
    b.raw(fixed(WAVE_BANK_NAME, 64))
    b.put("III", 24, 64, alignment)                     # entry metadata size, entry name size, alignment
    b.put("I", 0)                                       # compact format (unused: not a compact bank)
    b.put("II", 0, 0)                                   # build time (FILETIME)
    bank_data_len = b.pos() - bank_data_at

    meta_at = b.pos()
    data_offset = 0
    layout = []
    for name, count, pcm_bytes in entries:
        # mini wave format: codec 0 (PCM) | channels << 2 | rate << 5 | block align << 23 | 16-bit << 31
        fmt = 0 | (CHANNELS << 2) | (SAMPLE_RATE << 5) | ((CHANNELS * 2) << 23) | (1 << 31)
        b.put("IIIIII", count << 4, fmt, data_offset, len(pcm_bytes), 0, 0)  # flags|duration, format, play region, loop region
        layout.append(data_offset)
        data_offset += len(pcm_bytes)
        data_offset += (-data_offset) % alignment
    meta_len = b.pos() - meta_at

    names_at = b.pos()
    for name, _, _ in entries:
        b.raw(fixed(name, 64))
    names_len = b.pos() - names_at

    b.align(alignment)
    wave_at = b.pos()
    for (name, count, pcm_bytes), offset in zip(entries, layout):
        assert b.pos() - wave_at == offset
        b.raw(pcm_bytes)
        b.align(alignment)
    wave_len = b.pos() - wave_at

    b.patch(segments, "I" * 10,
            bank_data_at, bank_data_len,
            meta_at, meta_len,
            0, 0,                                       # seek tables
            names_at, names_len,
            wave_at, wave_len)
    return bytes(b.data)


def make_xsb(curve_offsets):
    """Sound bank, as SoundBank(AudioEngine, string) reads it: simple cues only."""
    b = Blob()
    b.raw(b"SDBK")
    b.put("HHH", TOOL_VERSION, XSB_VERSION, 0)         # tool version, format version, crc
    b.put("II", 0, 0)                                   # last modified (FILETIME)
    b.put("B", PLATFORM)
    b.put("HH", len(CUES), 0)                           # simple cues, complex cues
    b.put("H", 0)                                       # unknown
    b.put("H", len(CUES))                               # total cues
    b.put("B", 1)                                       # wave banks
    b.put("H", len(CUES))                               # sounds
    names = b"".join(c.encode("ascii") + b"\0" for c in CUES)
    b.put("H", len(names))                              # cue name table length
    b.put("H", 0)                                       # unknown
    offsets = b.put("I" * 10, *([0] * 10))
    # simple cues, complex cues, cue names, ?, variation tables, ?, wave bank names,
    # cue name hash table, cue name hash values, sounds
    b.raw(fixed(SOUND_BANK_NAME, 64))

    wave_banks_at = b.raw(fixed(WAVE_BANK_NAME, 64))
    names_at = b.raw(names)

    simple_at = b.pos()
    cue_slots = []
    for _ in CUES:
        b.put("B", 0)                                   # flags
        cue_slots.append(b.put("I", 0))                 # sound offset, patched below

    sounds_at = b.pos()
    clip_slots = []
    for cue, slot in zip(CUES, cue_slots):
        b.patch(slot, "I", b.pos())
        complex_sound = cue in LOOPING
        curves = [curve_offsets[FORCE_CURVE]] if cue in FORCE_CUES else []
        flags = (0x01 if complex_sound else 0) | (0x02 if curves else 0)
        b.put("B", flags)
        b.put("H", DEFAULT_CATEGORY)
        b.put("B", VOLUME_0DB)
        b.put("h", 0)                                   # pitch (read as value / 1000)
        b.put("B", 0)                                   # priority
        b.put("H", 0)                                   # unknown (filter)
        if complex_sound:
            b.put("B", 1)                               # clips
        else:
            b.put("HB", 0, 0)                           # track, wave bank
        if curves:
            b.put("HB", 2 + 1 + 4 * len(curves), len(curves))  # block length, curve count
            for offset in curves:
                b.put("I", offset)                      # offset of the curve in the .xgs
        if complex_sound:
            b.put("B", VOLUME_0DB)                      # clip volume
            clip_slots.append(b.put("I", 0))            # clip event list offset, patched below
            b.put("HH", 0, 0)                           # filter flags, filter frequency

    for slot in clip_slots:
        b.patch(slot, "I", b.pos())
        b.put("B", 1)                                   # events
        b.put("I", 1)                                   # event 1 (play wave) at time 0
        b.put("H", 0)                                   # random offset
        b.put("BB", 0, 0)                               # unknown, flags
        b.put("HB", 0, 0)                               # track, wave bank
        b.put("B", LOOP_FOREVER)                        # loop count
        b.put("HH", 0, 0)                               # pan angle, pan arc

    b.patch(offsets, "I" * 10, simple_at, 0, names_at, 0, 0, 0, wave_banks_at, 0, 0, sounds_at)
    return bytes(b.data)


def build():
    xgs, curve_offsets = make_xgs()
    return {
        "SoundEffects.xgs": xgs,
        "Sounds.xsb": make_xsb(curve_offsets),
        "Sounds.xwb": make_xwb(),
    }


def main(argv):
    here = os.path.dirname(os.path.abspath(__file__))
    files = build()
    if "--check" in argv:
        stale = []
        for name, data in files.items():
            path = os.path.join(here, name)
            if not os.path.exists(path) or open(path, "rb").read() != data:
                stale.append(name)
        if stale:
            print("out of date (run make_xact.py): " + ", ".join(stale))
            return 1
        print("XACT banks up to date")
        return 0
    for name, data in files.items():
        with open(os.path.join(here, name), "wb") as f:
            f.write(data)
        print("wrote %s (%d bytes)" % (name, len(data)))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
