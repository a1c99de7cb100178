/*
 * Declares the event handler signature that passes a sender and an untyped message object.
 */
using Daltalix;

namespace SingleInstance;

public delegate void NewInstanceMessageEventHandler(object sender, object message);
