#!/bin/sh
# Installs or uninstalls the {APPNAME} init script.
# Run by the Linux service controller from the folder it extracted this script, script.sh and service into.
here=$(dirname "$0")
init=/etc/init.d/{APPNAME}
lib=/usr/local/lib/{APPNAME}
case "$1" in
install)
    mkdir -p "$lib" || exit 1
    cp "$here/script.sh" "$lib/script.sh" && chmod 755 "$lib/script.sh" || exit 1
    cp "$here/service" "$init" && chmod 755 "$init" || exit 1
    if command -v update-rc.d >/dev/null 2>&1; then
        update-rc.d {APPNAME} defaults || exit 1
    elif command -v chkconfig >/dev/null 2>&1; then
        chkconfig --add {APPNAME} || exit 1
    fi
    ;;
uninstall)
    [ -x "$init" ] && "$init" stop
    if command -v update-rc.d >/dev/null 2>&1; then
        update-rc.d -f {APPNAME} remove
    elif command -v chkconfig >/dev/null 2>&1; then
        chkconfig --del {APPNAME}
    fi
    rm -f "$init"
    rm -rf "$lib"
    ;;
*)
    echo "usage: $0 install|uninstall" >&2
    exit 2
    ;;
esac
exit 0
