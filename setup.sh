#!/bin/sh
# Machine setup, run once on a new machine (Debian, x86 or Arm): what the build, the content pipeline and the game need.
set -e
SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
$SUDO apt-get update -qq
DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq \
    python3 xvfb xdotool libsdl2-2.0-0 libopenal-dev libfreeimage-dev ffmpeg fonts-dejavu-core >/dev/null
# The MonoGame content pipeline calls ffmpeg and ffprobe by these names
$SUDO ln -sf "$(command -v ffmpeg)" /usr/local/bin/mgcb-ffmpeg
$SUDO ln -sf "$(command -v ffprobe)" /usr/local/bin/mgcb-ffprobe
cd "$(dirname "$0")"
dotnet tool restore
