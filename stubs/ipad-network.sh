#!/usr/bin/env bash
# The local network the legacy RPC tests run on: a network namespace "alsavia-ipad" for the iPad
# stand-in (stubs/RpcIPad), joined to this machine by a veth pair. This machine's end is
# alsavia-pc, 10.213.7.1; the iPad's end is 10.213.7.2. Multicast (the PC's and the iPad's
# announces) crosses the pair. Made anew on every run. Needs root.
set -euo pipefail
ip netns del alsavia-ipad 2>/dev/null || true
ip link del alsavia-pc 2>/dev/null || true
ip netns add alsavia-ipad
ip link add alsavia-pc type veth peer name alsavia-ipad
ip link set alsavia-ipad netns alsavia-ipad
ip addr add 10.213.7.1/24 dev alsavia-pc
ip link set alsavia-pc up
ip -n alsavia-ipad addr add 10.213.7.2/24 dev alsavia-ipad
ip -n alsavia-ipad link set alsavia-ipad up
ip -n alsavia-ipad link set lo up
# The iPad joins the announce group on the interface its route names.
ip -n alsavia-ipad route add default dev alsavia-ipad
