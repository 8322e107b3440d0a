/*
 * Sends one UTF-8 string to a local named pipe without waiting for the write to finish, and
 * silently drops any failure. The callback completes the write and closes the pipe.
 */
using System;
using System.IO.Pipes;
using System.Text;


namespace RangeProtocol
{
    public class PipeClient
	{
        //单向发送信号
        public void Send(string SendStr, string PipeName, int TimeOut = 500)
        {
            try
            {
                var pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.Asynchronous);
                // If no server accepts within TimeOut milliseconds, the exception is swallowed and
                // nothing is sent.
                pipeClient.Connect(TimeOut);

                var buffer = Encoding.UTF8.GetBytes(SendStr);
                pipeClient.BeginWrite(buffer, 0, buffer.Length, AsyncSend, pipeClient);
            }
            catch { }
        }

        //异步方法
        private void AsyncSend(IAsyncResult iar)
        {
            try
            {
                var pipeClient = (NamedPipeClientStream)iar.AsyncState;
                pipeClient.EndWrite(iar);
                pipeClient.Flush();
                pipeClient.Close();
                pipeClient.Dispose();
            }
            catch { }
        }
	}
}
