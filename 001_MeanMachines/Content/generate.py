#!/usr/bin/env python3
"""Writes the placeholder content sources that Content.mgcb builds (what GameEngine.LoadSprites, the fonts and the
songs the code names load): opaque PNG rectangles under Sprites/, silent WAV songs under Audio/Music/, .spritefont files under
Fonts/. Python standard library only. A file is rewritten only when its bytes change, so mgcb's
incremental build stays incremental. Then checks that Content.mgcb builds exactly these files."""
import io, os, re, struct, sys, wave, zlib

ROOT = os.path.dirname(os.path.abspath(__file__))

# path, width x height (columns and rows divide it; origins fall inside), colour variants
SPRITES = """
Logo 512x256
Menu/MainButtons 450x200
Menu/MapButtons 300x160
Menu/MapTypeButtons 300x160
Menu/TimeStockButtons 300x80
Menu/ItemRateButtons 300x160
Menu/FuelLevelButtons 300x120
Menu/OnOffButtons 300x80
Menu/ButtonFrame 225x100
Menu/ButtonFrameSmall 150x80
Menu/SliderArea 200x40
Menu/SliderArrow 24x40
Menu/AutofireBox 64x64
Menu/Closer 340x170
Menu/RobotArm 16x16
Menu/RobotHand 60x40
Menu/ProductionTexts 600x40
Menu/Gear 96x96
Menu/ChangeRobotBox 300x110 5
Menu/ChangeAutoFireBox 300x110
Interface/HUD 750x100 5
Interface/HUDNoEnergy 250x100 5
Interface/Cog 40x40 5
Interface/HudItems 160x36 5
Interface/Stock 48x24 5
Interface/ScoreboardRace 576x620 5
Interface/ScoreboardRaceStock 576x620 5
Interface/ScoreboardBattle 576x620 5
Interface/ScoreboardSingleplayer 576x620 5
Interface/PressStart 250x150
Interface/ScoreGuy 128x64 5
Interface/Achievement 20x20 3
Interface/Ranks 384x64
Interface/GoalPointerSmall 80x40
Player/Rocket 300x250 5
Player/Head 50x40 5
Player/Eye 32x26 5
Player/Body 186x70 5
Player/Plates 310x70 5
Player/Armor 52x48 5
Player/Weapon 80x48 5
Player/MissileLauncher 80x48 5
Player/MineLayer 80x48 5
Player/ChargeGlow 128x64 5
Player/Core 40x50
Player/Glow 100x100 5
Player/Thruster 50x40 5
Player/ThrusterFlame 120x40
Player/Shield 150x150 5
Player/HitArea 60x100
Player/Shadow 64x16
Shadow 128x32
Player/FuelMeter 186x80
Bullets/BulletLarge 30x50 5
Bullets/Missile 40x10 5
Bullets/Explosion 1840x80
Bullets/Mine 24x24 5
Environment/Ground 150x200
Environment/VerticalGround 50x200
Environment/Lava 1200x200
Environment/LavaBottom 1200x400
Environment/Turret 60x40 5
Environment/MineSpitter 60x40 5
PowerUps/MissileAmmo 40x40
PowerUps/Armor 40x40
PowerUps/FuelCell 40x40
PowerUps/MineAmmo 40x40
PowerUps/Sheep 72x52
PowerUps/SheepDead 360x52
Comic1 1200x800
Comic2 1200x800
Comic3 1200x800
Comic4 1200x800
Title 1200x800
Controls 900x500
Menu/Instructions1 900x600
Menu/Instructions2 900x600
Menu/Instructions3 900x600
Menu/Instructions4 900x600
Menu/Instructions5 900x600
Menu/Background 256x256
Menu/ConveyorBelt 100x32
Menu/GetReady 600x150
Menu/Body 960x380
Menu/GameBoard 960x280
Menu/RobotBoard 960x280
Menu/AudioBoard 960x280
Menu/HighscoreBoard 960x280
Menu/CoverBoard 960x200
Menu/HowToPlayButton 200x40
Menu/StartButton 300x60
Menu/PlayerBox 625x110
Environment/Goal 1200x100
Environment/BackgroundWall 1200x256
Environment/Wall 200x256
"""
# Strip layout (columns x rows) where it is not 1x1; only used to draw a border round each frame.
FRAMES = {"Menu/MainButtons": (2, 4), "Menu/MapButtons": (2, 4), "Menu/MapTypeButtons": (2, 4),
          "Menu/TimeStockButtons": (2, 2), "Menu/ItemRateButtons": (2, 4), "Menu/FuelLevelButtons": (2, 3),
          "Menu/OnOffButtons": (2, 2), "Menu/ButtonFrame": (1, 2), "Menu/ButtonFrameSmall": (1, 2),
          "Menu/AutofireBox": (1, 2), "Menu/ProductionTexts": (3, 1), "Menu/ChangeRobotBox": (2, 1),
          "Menu/ChangeAutoFireBox": (2, 1), "Interface/HUD": (3, 1), "Interface/HudItems": (5, 1),
          "Interface/Stock": (2, 1), "Interface/ScoreboardRace": (3, 1), "Interface/ScoreboardRaceStock": (3, 1),
          "Interface/ScoreboardBattle": (3, 1), "Interface/ScoreboardSingleplayer": (3, 1),
          "Interface/ScoreGuy": (2, 1), "Interface/Ranks": (6, 1), "Player/Rocket": (2, 1), "Player/Body": (3, 1),
          "Player/Plates": (5, 1), "Player/ChargeGlow": (2, 1), "Player/ThrusterFlame": (6, 1),
          "Player/FuelMeter": (3, 1), "Bullets/Explosion": (23, 1), "Environment/Ground": (1, 4),
          "PowerUps/SheepDead": (5, 1)}
# Transparent rectangles (frame, x0, y0, x1, y1 in the frame's own pixels) where the code reads the art's shape:
# The rocket's body is narrower than its frame and each Plates and Body frame is one band of the robot:
# their shapes give the masses, and the rocket must outfly the lava, the thruster lift the robot. The core is a smaller
# centre, light enough for a robot to outclimb the singleplayer lava. The HUD's fuel bars (frames 0, 1) are a stripe,
# and its panels leave a window where the item boxes behind them show. The robot box's frame 0 leaves a window on the
# robot colour behind it.
PANEL = (20, 35, 125, 100)
CLEAR = {"Player/Rocket": [(f, x, 0, x + 45, 250) for f in (0, 1) for x in (0, 105)],
         "Player/Plates": [(f, 0, y, 62, y + 14) for f in range(5) for y in range(0, 70, 14) if y != 14 * f],
         "Player/Body": [(f, 0, (70 * y) // 3, 62, (70 * y + 70) // 3) for f in range(3) for y in range(3) if y != f],
         "Interface/HUD": [(0, 0, 0, 250, 20), (0, 0, 32, 250, 100), (1, 0, 0, 250, 20), (1, 0, 32, 250, 100), (2,) + PANEL],
         "Interface/HUDNoEnergy": [(0,) + PANEL],
         "Player/Core": [(0, 0, 0, 12, 50), (0, 28, 0, 40, 50), (0, 12, 0, 28, 15), (0, 12, 35, 28, 50)],
         "Menu/ChangeRobotBox": [(0, 8, 8, 142, 80)]}
# <path><i><R><G><B>: GameEngine.GetColors() (5) and the Achievement colours (3)
VARIANTS = {"5": [(255, 0, 0), (0, 255, 0), (0, 153, 255), (255, 255, 0), (255, 255, 255)],
            "3": [(255, 255, 128), (128, 255, 255), (255, 128, 128)]}
# name, size, bold
FONTS = """Loader 28 b
Standard 16
HighscoreEntry 14
Slider 18 b
PlayerBox 32 b
PlayerBoxSmall 24 b
HUDName 13
HUDScore 16 b
HUDStock 14 b
HUDAmmo 12 b
TimeLeft 32 b
Pause 48 b
PauseInfo 12
ScoreboardName 20 b
ScoreboardSum 14
ScoreboardPartSum 12
ScoreboardTotal 26 b
ScoreboardAchievement 11
ScoreboardRank 20 b"""
SONGS = ["Intro", "Menu", "Race", "Battle", "Singleplayer"]
FONT_XML = """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>DejaVu Sans</FontName>
    <Size>%s</Size>
    <Spacing>0</Spacing>
    <UseKerning>true</UseKerning>
    <Style>%s</Style>
    <DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions>
      <CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion>
    </CharacterRegions>
  </Asset>
</XnaContent>
"""

written = []


def put(rel, data):
    path = os.path.join(ROOT, rel)
    written.append(rel)
    try:
        with open(path, "rb") as f:
            if f.read() == data:
                return
    except OSError:
        pass
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def png(w, h, cols, rows, fill, clear=()):
    """Opaque RGBA image: every frame filled with `fill` (a bit darker per frame) inside a darker border."""
    fw, fh = w // cols, h // rows
    b = 2 if min(fw, fh) >= 16 else 1
    px = lambda c: bytes(c) + b"\xff"
    edge = px([v // 2 for v in fill])
    lines = []
    for r in range(rows):
        inner = b"".join(edge * b + px([int(v * (1 - 0.06 * ((c + r * cols) % 4))) for v in fill]) * (fw - 2 * b)
                         + edge * b for c in range(cols))
        border_line, inner_line = b"\0" + edge * w, b"\0" + inner
        lines += [border_line] * b + [inner_line] * (fh - 2 * b) + [border_line] * b
    for f, x0, y0, x1, y1 in clear:
        x, y = 1 + 4 * (f % cols * fw + x0), f // cols * fh
        for i in range(y + y0, y + y1):
            lines[i] = lines[i][:x] + b"\0" * 4 * (x1 - x0) + lines[i][x + 4 * (x1 - x0):]
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"".join(lines), 9)) + chunk(b"IEND", b""))


def colour(name):
    """A light flat colour from the name (so dark text on it stays readable)."""
    h = zlib.crc32(name.encode())
    return [96 + (h >> s) % 128 for s in (0, 8, 16)]


for line in SPRITES.split("\n"):
    if not line:
        continue
    name, size, *variants = line.split()
    w, h = map(int, size.split("x"))
    cols, rows = FRAMES.get(name, (1, 1))
    assert w % cols == 0 and h % rows == 0 and w <= 2048, name
    base = colour(name)
    put("Sprites/%s.png" % name, png(w, h, cols, rows, base, CLEAR.get(name, ())))
    for i, c in enumerate(VARIANTS[variants[0]] if variants else []):
        tint = [(3 * a + b) // 4 for a, b in zip(c, base)]
        put("Sprites/%s%d%d%d%d.png" % (name, i, *c), png(w, h, cols, rows, tint, CLEAR.get(name, ())))

for line in FONTS.split("\n"):
    name, size, *bold = line.split()
    put("Fonts/%s.spritefont" % name, (FONT_XML % (size, "Bold" if bold else "Regular")).encode())

for name in SONGS:  # 1 s of silence, 44.1 kHz stereo 16-bit (22 kHz mono fails in libvorbis)
    buf = io.BytesIO()
    with wave.open(buf, "wb") as wav:
        wav.setnchannels(2)
        wav.setsampwidth(2)
        wav.setframerate(44100)
        wav.writeframes(bytes(44100 * 4))
    put("Audio/Music/%s.wav" % name, buf.getvalue())

with open(os.path.join(ROOT, "Content.mgcb")) as f:
    built = set(re.findall(r"^/build:([^;\r\n]+)", f.read(), re.M))
missing, unlisted = built - set(written), set(written) - built
if missing or unlisted:
    sys.exit("generate.py: Content.mgcb and generate.py disagree: not generated %s, not built %s"
             % (sorted(missing), sorted(unlisted)))
print("generate.py: %d content sources up to date in %s" % (len(written), ROOT))
