// Stands in for FairyGUI's EventDispatcher, EventListener, EventContext, InputEvent and the EventCallback delegates.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);

    public class InputEvent
    {
        public bool isDoubleClick;
    }

    public class EventContext
    {
        public object sender;
        public object data;
        public InputEvent inputEvent = new InputEvent();
    }

    public class EventDispatcher
    {
    }

    public class EventListener
    {
        readonly object _owner;
        readonly List<Delegate> _callbacks = new List<Delegate>();
        readonly List<EventCallback1> _captures = new List<EventCallback1>();
        /// <summary>The owner's own reaction (a button's toggle), run first and kept by Clear.</summary>
        internal EventCallback0 ownerHandler;

        public EventListener(object owner)
        {
            _owner = owner;
        }

        /// <summary>As FairyGUI's bridge does, adding a handler already there moves it to the end instead of doubling it.</summary>
        public void Add(EventCallback0 callback) { _callbacks.Remove(callback); _callbacks.Add(callback); }
        /// <summary>The capture flag (never passed by the game) also makes a parameterless anonymous method pick the EventCallback0 overload, as Unity's compiler did.</summary>
        public void Add(EventCallback1 callback, bool capture = false)
        {
            if (capture)
            {
                _captures.Remove(callback);
                _captures.Add(callback);
            }
            else
            {
                _callbacks.Remove(callback);
                _callbacks.Add(callback);
            }
        }

        public void Remove(EventCallback0 callback) { _callbacks.Remove(callback); }
        public void Remove(EventCallback1 callback) { _callbacks.Remove(callback); }
        public void AddCapture(EventCallback1 callback) { _captures.Add(callback); }
        public void RemoveCapture(EventCallback1 callback) { _captures.Remove(callback); }

        public void Set(EventCallback0 callback)
        {
            _callbacks.Clear();
            Add(callback);
        }

        public void Set(EventCallback1 callback)
        {
            _callbacks.Clear();
            Add(callback);
        }

        public void Clear()
        {
            _callbacks.Clear();
            _captures.Clear();
        }

        public void Call()
        {
            Call(null);
        }

        public void Call(object data)
        {
            EventContext context = new EventContext { sender = _owner, data = data };
            if (ownerHandler != null)
                ownerHandler();
            foreach (EventCallback1 c in _captures.ToArray())
            {
                c(context);
            }
            foreach (Delegate d in _callbacks.ToArray())
            {
                if (d is EventCallback1 c1)
                    c1(context);
                else
                    ((EventCallback0)d)();
            }
        }
    }
}
