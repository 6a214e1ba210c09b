/*
 * Client end of a named pipe: it opens an asynchronous two-way client stream to the given server
 * and pipe name and hands it to the base class. Starting connects, then calls Invoke.
 */
using ValnoRa.Base.Logging;
using System.IO.Pipes;

namespace ValnoRa.Base.Helpers
{
    public class ClientPipe : BasicPipe
    {
        private readonly NamedPipeClientStream pipe;

        public ClientPipe(string serverName, string pipeName)
            : base("Client")
        {
            this.pipeName = pipeName;

            pipe = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            SetPipeStream(pipe);            
        }


        public bool IsConnected => pipe.IsConnected;

        internal override int PipeId()
        {
            return 0;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Connect without a timeout blocks until the server end of the pipe accepts.
            pipe.Connect();
            Invoke();
        }
    }
}
