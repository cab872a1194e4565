// Stand-in for MvvmLight's Messenger (the MvvmLight package is not served here): sends a message to the actions registered for its token.
using System;
using System.Collections.Generic;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// 按令牌收发消息
    /// </summary>
    public class Messenger
    {
        private readonly List<KeyValuePair<object, Delegate>> _actions = new List<KeyValuePair<object, Delegate>>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<T>(object recipient, object token, Action<T> action)
        {
            _actions.Add(new KeyValuePair<object, Delegate>(token, action));
        }

        public void Send<T>(T message, object token)
        {
            foreach (var pair in _actions.ToArray())
            {
                if (Equals(pair.Key, token) && pair.Value is Action<T> action)
                {
                    action(message);
                }
            }
        }
    }
}
