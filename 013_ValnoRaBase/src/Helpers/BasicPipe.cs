using System;
using System.IO;
using System.IO.Pipes;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Helpers
{
    /// <summary>
    /// Exchanges text lines over a named pipe: SendData writes one line, and every line read on
    /// the worker thread is raised through ReadDataEvent.
    /// </summary>
    public abstract class BasicPipe : ThreadWorker
    {
        protected string pipeName;
        private PipeStream pipeStream;
        private StreamWriter writer;

        protected BasicPipe(string name)
        {
            Logger = LogManager.GetLogger(name);
        }

        public event EventHandler<PipeEventArgs> ReadDataEvent;

        public void SendData(string data)
        {
            lock (pipeStream)
            {
                writer.WriteLine(data);
                writer.Flush();
            }
        }

        internal abstract int PipeId();

        protected void SetPipeStream(PipeStream stream)
        {
            pipeStream = stream;
            writer = new StreamWriter(stream);
        }

        protected override void OnInvoke()
        {
            var reader = new StreamReader(pipeStream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                ReadDataEvent?.Invoke(this, new PipeEventArgs { Data = line });
            }
        }

        protected override void OnRequestStop()
        {
            base.OnRequestStop();
            // Closing the pipe ends the pending read, so the worker thread can stop.
            pipeStream.Close();
        }
    }
}
