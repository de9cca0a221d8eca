/*
 * Defines a message with a Body fixed at construction and a writable Response, and event arguments
 * that pair such a message with a callback that receives it.
 */
using System.Runtime.CompilerServices;
using System;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    public class MessageEventArgs : EventArgs
    {
        public Message Message { get; private set; }
        public Action<Message> Callback { get; private set; }
        public MessageEventArgs(Message message, Action<Message> callback)
        {
            this.Message = message;
            this.Callback = callback;
        }
    }


    public class Message
    {
        public object Body { get; private set; }
        public object Response { get; set; }
        public Message(object body)
        {
            this.Body = body;
        }
    }
}
