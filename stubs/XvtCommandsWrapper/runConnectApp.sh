#!/bin/sh
# Stand-in for the device's connect application that the CITU backend runs before it connects on
# Linux. The stand-in device (libXvtCommandsWrapper.so) needs nothing started.
echo "runConnectApp.sh: stand-in device, nothing to start"
