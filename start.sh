#!/usr/bin/env bash
# Starts Hotkeycontrol under Mono on the X display :42. When that display is not running yet, it
# brings up Xvfb there with trayer as the system tray (at the top, clear of the hotkey panel) first.
# Arguments go to the program.
here=$(cd "$(dirname "$0")" && pwd)
exe="$here/Hotkeycontrol/bin/Debug/net48/Hotkeycontrol.exe"
export DISPLAY=:42
[ -f "$exe" ] || dotnet build "$here/Hotkeycontrol.slnx" >&2 || exit 1
if ! xdotool getdisplaygeometry >/dev/null 2>&1; then
    Xvfb "$DISPLAY" -screen 0 1280x800x24 >/dev/null 2>&1 &
    for i in $(seq 50); do xdotool getdisplaygeometry >/dev/null 2>&1 && break; sleep 0.1; done
    trayer --edge top --align right --widthtype request --height 24 --SetDockType true >/dev/null 2>&1 &
    sleep 1
fi
# Mono's machine registry gets the stand-in for Adobe Reader that opens the manual.
acro="/etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/app paths/acrord32.exe"
[ -f "$acro/values.xml" ] || { mkdir -p "$acro" && printf '<values>\n<value name="" type="string">%s</value>\n</values>\n' "$here/stubs/AcroRd32" > "$acro/values.xml"; }
MONO_IOMAP=all exec mono "$exe" "$@"
