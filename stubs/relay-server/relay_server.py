#!/usr/bin/python3
"""Stand-in for the relay server that carries messages between the PC and the iPads.

A WebSocket server (python3-websockets). Devices log in per e-mail with a key or a token
("login" -> "logged_in" with the devices of that e-mail, or "login_failed"); the others of the
e-mail hear "client_logged_in", "client_disconnected" and "client_set_is_busy". Every message
with a "destination" is forwarded to that device of the same e-mail with its "source" set.

    /usr/bin/python3 relay_server.py --port 9000 [--cert CERT --key KEY]
"""
import argparse
import asyncio
import json
import ssl

import websockets

ACCOUNTS = {}  # e-mail -> {guid: [websocket, device info]}


async def send(websocket, message):
    try:
        await websocket.send(json.dumps(message))
    except websockets.ConnectionClosed:
        pass


async def tell_others(email, guid, message):
    for other, (websocket, _) in list(ACCOUNTS.get(email, {}).items()):
        if other != guid:
            await send(websocket, message)


async def leave(email, guid):
    devices = ACCOUNTS.get(email, {})
    if devices.pop(guid, None) is not None:
        await tell_others(email, guid, {"type": "client_disconnected", "guid": guid})


async def handle(websocket, path=None):
    email = guid = None
    try:
        async for text in websocket:
            try:
                message = json.loads(text)
            except ValueError:
                await send(websocket, {"type": "error", "message": "Not JSON."})
                continue
            kind = message.get("type")
            if kind == "login":
                info = message.get("client") or {}
                if not message.get("email") or not (message.get("key") or message.get("token")) or not info.get("guid"):
                    await send(websocket, {"type": "login_failed", "message": "E-mail and key or token are required."})
                    continue
                email, guid = message["email"].lower(), info["guid"]
                info["remote_address"] = websocket.remote_address[0]
                info.setdefault("is_busy", False)
                devices = ACCOUNTS.setdefault(email, {})
                if guid in devices and devices[guid][0] is not websocket:
                    await send(devices[guid][0], {"type": "disconnected_duplicate"})
                devices[guid] = [websocket, info]
                await send(websocket, {"type": "logged_in", "clients": [i for _, i in devices.values()]})
                await tell_others(email, guid, {"type": "client_logged_in", "client": info})
            elif email is None:
                await send(websocket, {"type": "error", "message": "Not logged in."})
            elif kind == "logout":
                await leave(email, guid)
                email = guid = None
            elif kind == "set_is_busy":
                ACCOUNTS[email][guid][1]["is_busy"] = bool(message.get("value"))
                await tell_others(email, guid, {"type": "client_set_is_busy", "source": guid, "value": bool(message.get("value"))})
            elif kind == "ping":
                await send(websocket, {"type": "ping"})
            elif "destination" in message:
                message["source"] = guid
                destination = ACCOUNTS[email].get(message["destination"])
                if destination is None:
                    await send(websocket, {"type": "error", "message": "Device %s is not online." % message["destination"]})
                else:
                    await send(destination[0], message)
            else:
                await send(websocket, {"type": "error", "message": "Unknown message."})
    except websockets.ConnectionClosed:
        pass
    finally:
        if email is not None:
            await leave(email, guid)


async def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=9000)
    parser.add_argument("--cert")
    parser.add_argument("--key")
    args = parser.parse_args()
    context = None
    if args.cert:
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(args.cert, args.key)
    async with websockets.serve(handle, args.host, args.port, ssl=context, max_size=None):
        print("relay server listening on", args.host, args.port, flush=True)
        await asyncio.Future()


if __name__ == "__main__":
    asyncio.run(main())
