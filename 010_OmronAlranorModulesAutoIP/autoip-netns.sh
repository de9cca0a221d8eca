#!/usr/bin/env bash
# Runs the AutoIP service (OMRON_EDC_Manager) in a network namespace of its own, never on this
# machine's interfaces (run as root):
#   autoip-netns.sh start [PEER_ADDRESS]  makes the namespace "autoip" with the adapter aip0, whose
#        veth peer aip0p sits in the namespace "autoip-peer" (holding PEER_ADDRESS/16 when given,
#        e.g. 169.254.10.20, the conflict case: it is saved as aip0's LastIPAddress, so the agent
#        probes it first, hears the peer and takes another), marks aip0 as the active AutoIP
#        adapter, and starts the service inside "autoip" under mono-service
#   autoip-netns.sh stop                  stops the service and deletes both namespaces
# Clients (AutoIpConsole, programs using the client library) run in the same namespace, with the
# same MONO_REGISTRY_PATH: ip netns exec autoip mono bin/Program.exe
# The registry is Mono's file registry in $MONO_REGISTRY_PATH (default /tmp/autoip-registry); the
# lock file is $ALRANOR_LOCK_DIR/OMRON_EDC_Manager.lock (default /tmp).
set -eu
bin=$(cd "$(dirname "$0")/../bin" && pwd)
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-/tmp/autoip-registry} MONO_IOMAP=all
lock=${ALRANOR_LOCK_DIR:-/tmp}/OMRON_EDC_Manager.lock
services=$MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset/services

values() { # values FOLDER 'name type value'...
  mkdir -p "$1"; local file=$1/values.xml; shift
  { echo "<values>"; for v in "$@"; do set -- $v; echo "  <value name=\"$1\" type=\"$2\">$3</value>"; done; echo "</values>"; } > "$file"
}

case "${1:-}" in
start)
  ip netns add autoip
  ip netns add autoip-peer
  ip link add aip0 netns autoip type veth peer name aip0p netns autoip-peer
  ip -n autoip link set lo up
  # WCF under Mono resolves 127.0.0.1 by name, which glibc refuses (AI_ADDRCONFIG) in a namespace
  # without any address outside 127/8: lo gets a documentation address that nothing reaches.
  ip -n autoip addr add 192.0.2.1/32 dev lo
  ip -n autoip-peer link set lo up
  ip -n autoip-peer link set aip0p up
  [ -n "${2:-}" ] && ip -n autoip-peer addr add "$2/16" dev aip0p
  ip -n autoip link set aip0 up
  # Linux does no link-local autoconfiguration of its own, so the service does not stand back.
  values "$services/tcpip/parameters" "IPAutoconfigurationEnabled int 0"
  values "$services/omron_edc_manager/parameters/interfaces/aip0" "Id string aip0" "Active int 1" "LastIPAddress string ${2:-0.0.0.0}"
  ip netns exec autoip mono-service -l:"$lock" -d:"$bin" "$bin/Omron.Alranor.AutoIP.AutoIpWinService.exe"
  echo "AutoIP service started in the namespace autoip (MONO_REGISTRY_PATH=$MONO_REGISTRY_PATH)"
  ;;
stop)
  if [ -f "$lock" ]; then
    pid=$(cat "$lock")
    kill "$pid" 2>/dev/null || true
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
  fi
  ip netns del autoip 2>/dev/null || true
  ip netns del autoip-peer 2>/dev/null || true
  ;;
*)
  sed -n '2,14p' "$0"; exit 2
  ;;
esac
