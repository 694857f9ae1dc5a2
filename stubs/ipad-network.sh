#!/usr/bin/env bash
# The local network the legacy RPC tests run on: a network namespace "alsavia-ipad" for the iPad
# stand-in (stubs/RpcIPad), with the network's switch, the bridge ipad-lan, holding the iPad's
# address 10.213.7.2. This machine joins it by a veth pair: its end is alsavia-pc, 10.213.7.1;
# stubs/start-alsavia.sh joins AlsaVia's own namespace the same way (10.213.7.3). Multicast
# (the PC's and the iPad's announces) crosses the bridge. Made anew on every run. Needs root.
set -euo pipefail
ip netns del alsavia-ipad 2>/dev/null || true
ip link del alsavia-pc 2>/dev/null || true
ip netns add alsavia-ipad
ip -n alsavia-ipad link add ipad-lan type bridge mcast_snooping 0
ip -n alsavia-ipad addr add 10.213.7.2/24 dev ipad-lan
ip -n alsavia-ipad link set ipad-lan up
ip -n alsavia-ipad link set lo up
ip link add alsavia-pc type veth peer name alsavia-pc-lan netns alsavia-ipad
ip -n alsavia-ipad link set alsavia-pc-lan master ipad-lan up
ip addr add 10.213.7.1/24 dev alsavia-pc
ip link set alsavia-pc up
# The iPad joins the announce group on the interface its route names.
ip -n alsavia-ipad route add default dev ipad-lan
