/*
 * Decodes one channel's samples from an ADS binary stream into a typed frame. The constructor
 * chooses the value reader for T once, and ReadFrame reuses it for every sample.
 */
using System;

using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.ScopeClient
{
	public class ClientChannel<T> : ClientChannel
	{
        private ISampleOperations<T> ops;

        internal ClientChannel(
			String name,
			AmsNetId target,
			bool useLocalServer,
			ChannelDescription description,
			long targetSampleTime)
			:base(name, target, useLocalServer, description, targetSampleTime)
		{
            ops = SampleOperations.InitSampleOperations<T>();
		}

		internal ClientChannel(
			String name,
			AmsNetId target,
			bool useLocalServer,
			ChannelDescription description,
			long targetSampleTime,
			object tag)
			:this(name, target, useLocalServer, description, targetSampleTime)
		{

		}

        public override IChannelFrame ReadFrame(AdsBinaryReader reader, long channelSamples)
        {
            long[] Ts = new long[channelSamples];
            T[] Vs = new T[channelSamples];

            for (int n = 0; n < channelSamples; n++)
            {
                // Each sample is read as a 64-bit time tag followed by its value, so the stream
                // must alternate time, value, time, value in exactly that order.
                Ts[n] = reader.ReadInt64();
                Vs[n] = ops.Read(reader);
            }

            return new ChannelFrame<T>(this, Ts, Vs);

        }

	}
}
