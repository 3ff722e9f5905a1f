#!/bin/sh
# Start command for FWUpdate on this machine (not part of the product): lays out a run folder with the
# build output and the stand-ins of this folder, and runs "mono FWUpdate.exe [argument]" there, on the
# display in DISPLAY or else under xvfb-run; then prints the exit code. Settings (environment):
#   FWUPDATE_RUN           the run folder, made anew (default /tmp/fwupdate-run)
#   FWUPDATE_FWSTS3        FW Status Register3 of the stand-in info tool (default 0x00000030, corporate;
#                          0x00000020 consumer; empty: no output)
#   FWUPDATE_POWER_SUPPLY  the power-supply folder (default: this folder's power_supply, AC online, 80%)
#   FWUPDATE_BIOS, FWUPDATE_EC  the system's BIOS and EC versions, major.minor (default 1.20 and 1.5),
#                          written to HKLM\HARDWARE\DESCRIPTION\System\BIOS in the run folder's Mono registry
stubs=$(cd "$(dirname "$0")" && pwd)
bin=$stubs/../bin/Debug/net48
run=${FWUPDATE_RUN:-/tmp/fwupdate-run}
bios=${FWUPDATE_BIOS:-1.20}
ec=${FWUPDATE_EC:-1.5}
key=$run/registry/LocalMachine/hardware/description/system/bios

rm -rf "$run" "$run\\"
mkdir -p "$key"
cp "$bin/FWUpdate.exe" "$bin/Config.ini" "$run/" || exit 1
cp "$stubs"/*.exe "$stubs"/*.bat "$stubs"/*.bin "$run/" 2>/dev/null
cp -r "$stubs/power_supply" "$run/"
# The code starts its tools in "<folder>\", which Mono does not map: the link lets them start.
ln -s "$run" "$run\\"
printf '<values>\n<value name="BIOSMajorRelease" type="int">%s</value>\n<value name="BIOSMinorRelease" type="int">%s</value>\n<value name="ECFirmwareMajorRelease" type="int">%s</value>\n<value name="ECFirmwareMinorRelease" type="int">%s</value>\n</values>\n' \
    "${bios%%.*}" "${bios#*.}" "${ec%%.*}" "${ec#*.}" > "$key/values.xml"

export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry"
export FWUPDATE_FWSTS3="${FWUPDATE_FWSTS3-0x00000030}"
export FWUPDATE_POWER_SUPPLY="${FWUPDATE_POWER_SUPPLY:-$run/power_supply}"
cd "$run" || exit 1
if [ -n "$DISPLAY" ]; then
    mono FWUpdate.exe "$@"
else
    xvfb-run -a mono FWUpdate.exe "$@"
fi
code=$?
[ -f FWUpdate_errorlog.txt ] && { printf 'FWUpdate_errorlog.txt: '; tail -n 1 FWUpdate_errorlog.txt; printf '\n'; }
echo "FWUpdate exit code: $code"
exit $code
