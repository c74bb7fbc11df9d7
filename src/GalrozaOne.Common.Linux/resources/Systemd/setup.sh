#!/bin/sh
# Installs or uninstalls the {APPNAME} systemd unit.
# Run by the Linux service controller from the folder it extracted this script, script.sh and service into.
here=$(dirname "$0")
unit=/etc/systemd/system/{APPNAME}.service
lib=/usr/local/lib/{APPNAME}
case "$1" in
install)
    mkdir -p "$lib" || exit 1
    cp "$here/script.sh" "$lib/script.sh" && chmod 755 "$lib/script.sh" || exit 1
    cp "$here/service" "$unit" && chmod 644 "$unit" || exit 1
    systemctl daemon-reload || exit 1
    systemctl enable {APPNAME}.service || exit 1
    ;;
uninstall)
    systemctl stop {APPNAME}.service
    systemctl disable {APPNAME}.service
    rm -f "$unit"
    rm -rf "$lib"
    systemctl daemon-reload
    ;;
*)
    echo "usage: $0 install|uninstall" >&2
    exit 2
    ;;
esac
exit 0
