/*
 * Listens on a local, inbound, single-instance named pipe and raises PipeMessage with the full
 * text each client writes. Listen starts an asynchronous wait for a client. After each connection
 * the callback reads until the client disconnects, closes the pipe, and creates and awaits a new
 * one with the same name. Clients are therefore served one at a time.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace RangeProtocol
{
    public delegate void DelegateMessage(string Reply);

    public class PipeServer
	{
        public event DelegateMessage PipeMessage;
        private string _pipeName;

        public void Listen(string PipeName)
        {
            try
            {
                _pipeName = PipeName;
                // A maximum of one instance means only one client can be connected at a time.
                var pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);
            }
            catch (Exception)
            {
            }
        }
        
        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            try
            {
                var pipeServer = (NamedPipeServerStream)iar.AsyncState;
                pipeServer.EndWaitForConnection(iar);

                using (var sr = new StreamReader(pipeServer))
                {
         	        try
                    {
                    	//获取信号
                        string ServerMessage = sr.ReadToEnd();

                        // A client that connects and writes nothing raises no event.
                        if(ServerMessage.Length != 0)
                            PipeMessage(ServerMessage);
                    }
                    catch (Exception)
                    {
                        // A failing read or handler is dropped, so the pipe is still created
                        // again below for the next client.
                    }

                    //重新创建
                    pipeServer.Close();
                    pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, pipeServer);
                }
            }
            catch { }
        }

	}
}
