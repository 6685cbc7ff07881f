/*
 * Tests the serial data providers against a simulated instrument on a socat pseudo-terminal pair.
 * The providers open COM21, and the test reads and writes the other end, COM22, as the instrument.
 * The SerialLine fixture is created once and shared by every test in the class. Each test must
 * therefore consume everything the provider writes, such as the four carriage returns sent on
 * opening, before the next test reads. Answer plays the instrument's side on a separate task while
 * the provider transacts, and WhileStreaming floods the line from another process to test the
 * streaming and quiet-line rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalnoNex.Infrastructure.Interface.DataProviders;
using Xunit;

namespace GalnoNex.Tests
{
    /// <summary>
    /// socat's pty pair in the current directory: the providers open COM21, the instrument is COM22.
    /// The instrument reads and writes through separate streams: Mono's FileStream buffers even at
    /// size 1, and on a tty its Flush writes the bytes it last read back out ahead of new ones.
    /// </summary>
    public sealed class SerialLine : IDisposable
    {
        private static readonly string[] Links = { "COM21", "COM22" };
        private readonly Process _socat;
        public readonly FileStream Reader, Writer;

        public SerialLine()
        {
            // Links left from an earlier run are deleted, so the wait below only sees links made
            // by this socat.
            foreach (string link in Links) File.Delete(link);
            _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM21 pty,raw,echo=0,link=COM22")
                { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() });
            // Waits up to 100 × 20 ms = 2 s for both links to appear. If they never do, opening
            // COM22 below throws.
            for (int i = 0; i < 100 && !Array.TrueForAll(Links, File.Exists); i++) Thread.Sleep(20);
            Reader = new FileStream("COM22", FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1, false);
            Writer = new FileStream("COM22", FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1, false);
        }

        public void Dispose()
        {
            // socat is stopped first, then the streams are closed and the links removed.
            _socat.Kill();
            _socat.WaitForExit();
            Reader.Dispose();
            Writer.Dispose();
            foreach (string link in Links) File.Delete(link);
        }
    }

    public class SerialDataProviderTests : IClassFixture<SerialLine>
    {
        private readonly SerialLine _line;

        public SerialDataProviderTests(SerialLine line)
        {
            _line = line;
        }

        /// <summary>
        /// What the instrument reads: count bytes, failing after 3 s.
        /// </summary>
        private string Read(int count)
        {
            Task<string> read = Task.Run(() =>
            {
                byte[] buffer = new byte[count];
                // A read of 0 bytes means end of stream and ends the loop early, leaving the rest
                // of the buffer as zero bytes.
                for (int got = 0, n = 1; got < count && n > 0; got += n) n = _line.Reader.Read(buffer, got, count - got);
                return Encoding.ASCII.GetString(buffer);
            });
            // Running the read on a task turns a silent line into a failed assertion after 3 s
            // instead of a test that blocks forever.
            Assert.True(read.Wait(3000), "the instrument read nothing");
            return read.Result;
        }

        private void Write(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            _line.Writer.Write(bytes, 0, bytes.Length);
            // Flush sends the bytes to the pty straight away.
            _line.Writer.Flush();
        }

        /// <summary>
        /// The instrument reads the command, then writes each piece after a pause of gap ms.
        /// </summary>
        private Task Answer(string command, int gap, params string[] pieces) => Task.Run(() =>
        {
            // The instrument checks that it received exactly the expected command before replying.
            // A mismatch fails inside the task and surfaces when the caller waits on it.
            Assert.Equal(command, Read(command.Length));
            foreach (string piece in pieces)
            {
                Thread.Sleep(gap);
                Write(piece);
            }
        });

        private SerialDataProvider Open()
        {
            // Opening port 21 writes four carriage returns. Reading them here means later reads
            // start at the provider's next output.
            SerialDataProvider provider = new SerialDataProvider(21);
            Assert.Equal("\r\r\r\r", Read(4));
            return provider;
        }

        /// <summary>
        /// The line settings of the providers' end, as stty reads them. A pty keeps the speed but
        /// not the parity or data bits.
        /// </summary>
        private static string LineSettings()
        {
            // stty reports the settings of COM21 while the provider still holds it open.
            Process stty = Process.Start(new ProcessStartInfo("stty", "-F COM21") { UseShellExecute = false, RedirectStandardOutput = true });
            string settings = stty.StandardOutput.ReadToEnd();
            stty.WaitForExit();
            return settings;
        }

        /// <summary>
        /// A device that keeps sending "9" every few milliseconds while during runs. It is a process
        /// of its own, so no pause of this one leaves a gap in the stream.
        /// </summary>
        private static void WhileStreaming(Action during)
        {
            // The shell writes to COM22 from its own process, and the 200 ms pause lets data start
            // flowing before the action runs.
            Process stream = Process.Start(new ProcessStartInfo("sh", "-c 'while :; do printf 9; sleep 0.002; done > COM22'") { UseShellExecute = false });
            Thread.Sleep(200);
            try
            {
                during();
            }
            finally
            {
                // The stream process is killed even when the action throws, so no stray data
                // reaches later tests.
                stream.Kill();
                stream.WaitForExit();
            }
        }

        [Fact]
        public void ConstructorsOpenThePortWithFourReturnsAndValidateWritesOpenOrClosed()
        {
            // CheckPort returns false for COM21 before any provider has opened it.
            Assert.False(SerialDataProvider.CheckPort("COM21"));
            using (SerialDataProvider provider = Open())
            {
                // Validate with no arguments writes one carriage return and returns true, both
                // while the port is open and after Close, as the two reads show.
                Assert.True(provider.Validate());
                Assert.Equal("\r", Read(1));
                provider.Close();
                Assert.True(provider.Validate());
                Assert.Equal("\r", Read(1));
                // With a command, Validate succeeds once the instrument answers "1" within the
                // 1000 ms wait.
                Task answer = Answer("V\r", 0, "1");
                Assert.True(provider.Validate("V\r", 1000));
                answer.Wait();
            }
            using (SerialDataProvider provider = new SerialDataProvider("COM21", 9600, 8, Parity.None, StopBits.Two, Handshake.None))
            {
                Assert.Equal("\r\r\r\r", Read(4));
                // Validate runs on a task, so a call that overruns its 200 ms wait fails within 3
                // s. With no reply it returns false, yet its command still reached the instrument.
                Task<bool> silent = Task.Run(() => provider.Validate("V\r", 200));
                Assert.True(silent.Wait(3000), "Validate waited past its wait");
                Assert.False(silent.Result);
                Assert.Equal("V\r", Read(2));

                // Reset sends the four opening carriage returns again, and the line keeps its 9600
                // baud.
                provider.Reset();
                Assert.Equal("\r\r\r\r", Read(4));
                Assert.Contains("speed 9600 baud", LineSettings());
            }
        }

        [Fact]
        public void TransactDataReturnsTheReplyAndShowsItsPiecesToSubscribers()
        {
            using (SerialDataProvider provider = Open())
            {
                object first = new object(), second = new object();
                // Subscribe adds an object only once, and unsubscribing an object that is absent
                // does nothing, so only second remains.
                provider.Subscribe(first);
                provider.Subscribe(first);
                provider.Subscribe(second);
                provider.Unsubscribe(first);
                provider.Unsubscribe(first);
                Assert.Equal(new List<object> { second }, provider.Subscribers);

                List<string> seen = new List<string>();
                // DataReceived fires for each piece that arrives and, as the expected list shows,
                // also with an empty string. The 100 ms gap splits the reply into "12." and "5\r",
                // and TransactData keeps reading until the carriage return, returning both pieces
                // joined.
                provider.DataReceived += (sender, e) => seen.Add(e.Data);
                Task answer = Answer("FLOW?\r", 100, "12.", "5\r");
                Assert.Equal("12.5\r", provider.TransactData("FLOW?\r", 1000));
                answer.Wait();
                Assert.Contains("", seen);
                Assert.Equal(new[] { "12.", "5\r" }, seen.FindAll(s => s != ""));
            }
        }

        [Fact]
        public void SilentLineThrowsOrReturnsThePartialReply()
        {
            using (SerialDataProvider provider = Open())
            {
                // With no reply within 100 ms, TransactData throws "The device did not respond.",
                // but the command was still sent.
                Exception e = Assert.Throws<Exception>(() => provider.TransactData("R\r", 100));
                Assert.Equal("The device did not respond.", e.Message);
                Assert.Equal("R\r", Read(2));

                // With ThrowTransactionErrors off, a reply without its closing carriage return is
                // returned as received once the timeout passes.
                provider.ThrowTransactionErrors = false;
                Task answer = Answer("R\r", 0, "12.");
                Assert.Equal("12.", provider.TransactData("R\r", 100));
                answer.Wait();
            }
        }

        [Fact]
        public void CorruptionCheckRejectsControlCharactersAndAStreamingLine()
        {
            using (SerialDataProvider provider = Open())
            {
                // With the corruption check on, a line that never stops sending makes the
                // transaction throw and sets ErrorStatus to Streaming.
                WhileStreaming(() => Assert.Throws<Exception>(() => provider.TransactData("R\r", 1000, true)));
                Assert.Equal(SerialDataStatus.Streaming, provider.ErrorStatus);

                // The transaction first discards what the stream left on the line.
                Task answer = Answer("R\r", 0, "1\u00012\r");
                Exception e = Assert.Throws<Exception>(() => provider.TransactData("R\r", 1000, true));
                Assert.Equal("Data is corrupted.", e.Message);
                Assert.Equal(SerialDataStatus.Corrupt, provider.ErrorStatus);
                answer.Wait();
            }
        }

        [Fact]
        public void SendDataAndResetReachTheInstrument()
        {
            using (SerialDataProvider provider = Open())
            {
                // Each SendData first discards unsent output, so the instrument reads each in turn.
                provider.SendData("S 5\r");
                Assert.Equal("S 5\r", Read(4));
                // A single byte goes out unchanged.
                provider.SendData((byte)'Z');
                Assert.Equal("Z", Read(1));

                // Reset sends the four carriage returns again, and the provider still transacts
                // normally afterwards.
                provider.Reset();
                Assert.Equal("\r\r\r\r", Read(4));
                Task answer = Answer("R\r", 0, "OK\r");
                Assert.Equal("OK\r", provider.TransactData("R\r", 1000));
                answer.Wait();
            }
        }

        [Fact]
        public void CreateProviderGivesAThreadSafeProviderThatReadsUntilTheLineIsQuietOrTheTimeout()
        {
            // CreateProvider turns a COM name into the thread-safe SerialDataProviderTS, which
            // also sends the four opening returns.
            using (SerialDataProviderTS provider = Assert.IsType<SerialDataProviderTS>(DataProviderUtility.CreateProvider("COM21")))
            {
                Assert.Equal("\r\r\r\r", Read(4));
                WhileStreaming(() =>
                {
                    // Against a line that never goes quiet, the transaction stops at its 300 ms
                    // timeout and returns the streamed 9s it read.
                    Task<string> streaming = Task.Run(() => provider.TransactData("R\r", 300));
                    Assert.True(streaming.Wait(3000), "the transaction outlasted its timeout");
                    Assert.StartsWith("9", streaming.Result);
                });
                // The command was still written, and is read here once the stream process has
                // stopped.
                Assert.Equal("R\r", Read(2));

                // The transaction first discards what the stream left on the line.
                Task answer = Answer("READ\r", 30, "FLOW 12.5\r", "PRES 3.1\r");
                // Both lines, sent 30 ms apart, come back as one reply even though the first ends
                // in a carriage return. Reading therefore ends only once the line stays quiet
                // longer than that gap.
                Assert.Equal("FLOW 12.5\rPRES 3.1\r", provider.TransactData("READ\r", 1000));
                answer.Wait();

                Assert.True(provider.Validate());
                Assert.Equal("\r", Read(1));
                answer = Answer("V\r", 0, "1");
                Assert.True(provider.Validate("V\r", 1000));
                answer.Wait();
            }
            // A name that is not a COM port cannot be turned into a provider.
            Exception e = Assert.Throws<Exception>(() => DataProviderUtility.CreateProvider("USB1"));
            Assert.StartsWith("Unable to create data provider", e.Message);
        }

        [Fact]
        public void ThreadSafeTransactionReturnsNullWhileAnotherHoldsThePort()
        {
            using (SerialDataProviderTS provider = new SerialDataProviderTS(21))
            {
                Assert.Equal("\r\r\r\r", Read(4));
                // The slow transaction holds the port while it waits up to 3000 ms for a reply.
                Task<string> slow = Task.Run(() => provider.TransactData("SLOW\r", 3000, false, 50));
                Assert.Equal("SLOW\r", Read(5));

                Stopwatch clock = Stopwatch.StartNew();
                // A second transaction with a timeout of 0 returns null while the port is held. It
                // waits at least 80 ms and no more than 300 ms before giving up.
                Assert.Null(provider.TransactData("FAST\r", 0));
                Assert.InRange(clock.ElapsedMilliseconds, 80, 300);

                // The instrument's reply ends the slow transaction, which returns it.
                Write("LATE\r");
                Assert.Equal("LATE\r", slow.Result);
            }
        }
    }
}
