#!/bin/sh
# Runs {APPNAME} ({APPDESC}) as a service; the program knows itself a service by this variable.
GALROZAONE_SERVICE_NAME={APPNAME}
export GALROZAONE_SERVICE_NAME
exec {APPPATH} {APPARGS}
