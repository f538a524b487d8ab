/*
 * Records typed, dated log messages and serializes them whole or through a stream.
 */
using NRosa.Core.Log;
using NRosa.Core.Model;
using System;

namespace NRosa.Core.Api
{
    public interface ILogger
    {
        void Log(String type, String message, DateTime logDate);
        void ClearLogs();
        /// <summary>
        /// The generic overload returns the serializer's result; the stream overloads return void.
        /// </summary>
        T SerializeLogs<T>(IFullLogSerializer<T> serializer);
        void SerializeLogs(StreamLogSerializer serializer);
        void SerializeLogs(StreamLogSerializer serializer, int limit);
		void Panic();
		int LogSize();
        void Halt();
	}
}
