#!/bin/bash
# Lays out a run install of LANDETRO WebMonitor from the build, as the installer would
# (PLAN.md "Install layout"), and runs WMCfgUpgradeTool for a fresh install into it.
#
#   scripts/install.sh [INSTALL_DIR] [WMCfgUpgradeTool switches: /key= /server= /port= /to= /from=
#                       /version= /build= /ipuser=]
#
# INSTALL_DIR defaults to run/install. An earlier layout there is removed first. Afterwards:
#   INSTALL_DIR/interface/            the web console's web root (014 src/ without code, with bin/), if built
#   INSTALL_DIR/interface/bin/        WMCfgUpgradeTool.exe and its libraries
#   INSTALL_DIR/interface/App_Data/   configuration.db, quarantine.db, proxyconfig.xml, WMONHISTORY.fdb
#   INSTALL_DIR/Proc/, INSTALL_DIR/MiddleQueue/
#   INSTALL_DIR/Interface -> interface and App_Data/ProxyConfig.xml -> proxyconfig.xml, as the code
#   names them both ways and Mono 6.8 matches file names by case
#   HKLM\SOFTWARE\LANDETRO\WebMonitor "Path" = INSTALL_DIR/ in the Mono registry ($MONO_REGISTRY_PATH)
#
# Firebird gets its database path as the code writes it: "Interface\App_Data\WMONHISTORY.fdb"
# relative to the working directory (the readers; run them from INSTALL_DIR) and
# "<Path>\Interface\App_Data\WMONHISTORY.fdb" (WMCfgUpgradeTool). On Linux those backslashes are
# part of one file name, so INSTALL_DIR holds two links of those names to
# interface/App_Data/WMONHISTORY.fdb; Firebird follows them, also when it creates the file.
set -e
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
INSTALL="$(realpath -m "${1:-$ROOT/run/install}")"
[ $# -gt 0 ] && shift

TOOL_PROJECT="$ROOT/WMCfgUpgradeTool/WMCfgUpgradeTool.csproj"
TOOL_OUT="$ROOT/WMCfgUpgradeTool/bin/Debug"
[ -f "$TOOL_OUT/WMCfgUpgradeTool.exe" ] || dotnet build "$TOOL_PROJECT" -nologo -v q

if [ -f "$INSTALL/interface/bin/WMCfgUpgradeTool.exe" ]; then rm -rf "$INSTALL"; fi
mkdir -p "$INSTALL/interface/App_Data" "$INSTALL/interface/bin" "$INSTALL/Proc" "$INSTALL/MiddleQueue"
cp -r "$TOOL_OUT/." "$INSTALL/interface/bin/"
# The web console (014), when built: its web root's files (markup, web.config, script, style, images) and bin/.
GUI_ROOT="$ROOT/LANDETRO.WebMonitor.GUI/src"
if [ -f "$GUI_ROOT/bin/LANDETRO.WebMonitor.GUI.dll" ]; then
  tar -C "$GUI_ROOT" --exclude='*.cs' --exclude=./obj -cf - . | tar -C "$INSTALL/interface" -xf -
  # EncryptionModule.dll (stand-in), shared with the engine, stands in the install folder itself.
  cp "$GUI_ROOT/bin/EncryptionModule.dll" "$INSTALL/"
fi
ln -sfn interface "$INSTALL/Interface"
ln -sfn proxyconfig.xml "$INSTALL/interface/App_Data/ProxyConfig.xml"
ln -sfn "interface/App_Data/WMONHISTORY.fdb" "$INSTALL/Interface\\App_Data\\WMONHISTORY.fdb"
ln -sfn "interface/App_Data/WMONHISTORY.fdb" "$INSTALL/\\Interface\\App_Data\\WMONHISTORY.fdb"

csharp -e "Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\LANDETRO\\WebMonitor\").SetValue(\"Path\", @\"$INSTALL/\");" >/dev/null

cd "$INSTALL"
mono interface/bin/WMCfgUpgradeTool.exe "$@"
echo "$INSTALL"
