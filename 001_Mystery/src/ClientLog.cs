/*
 * Groups an OSC client with a message list and a string log.
 */
using System.Collections.Generic;
using UnityOSC;

public struct ClientLog
{
    public OSCClient client;
    public List<OSCMessage> messages;
    public List<string> log;
}
