/*
 * Static logging entry points that take any object as the message, called by other code for info,
 * warnings and errors.
 */
using UnityEngine;
using LogType = UnityEngine.LogType;

namespace Core.ToolKits
{
    public static class Log
    {
        public static void Info(object message)
        {
        }

        public static void Warning(object message)
        {
        }

        public static void Error(object message)
        {
        }
    }
}
