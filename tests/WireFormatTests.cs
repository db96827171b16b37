/*
 * Checks that OVRAgentCommon's packets read back as written, that its reader refuses short,
 * overfull or wrongly marked packets, and that sequence numbers order across wraparound. Packet
 * builds the shared sample: five values of three kinds behind a header that holds two tokens and
 * two sequence numbers.
 */
using Xunit;

// the scenes, OVRAgent and its channel are static state on one range of ports: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WireFormatTests
{
	static byte[] Packet(out int length)
	{
		var writer = new OVRAgentCommon.BinaryWriter();
		writer.Write32(0xdeadbeef);
		writer.WriteF(1.5f);
		writer.Write8(true);
		writer.Write8((byte)7);
		writer.Write32(5);
		var data = new byte[4096];
		// WriteTo returns the bytes used, and the four numbers come back on the reader as sToken,
		// cToken, sSequence and cSequence.
		length = writer.WriteTo(data, 11, 22, 33, 44);
		return data;
	}

	[Fact]
	public void APacketReadsBackAsWritten()
	{
		int length;
		var data = Packet(out length);
		// 24 header bytes, two 32-bit values, one float and two bytes, 38 in all.
		Assert.Equal(24 + 2 * 4 + 4 + 2, length);
		var reader = new OVRAgentCommon.BinaryReader();
		Assert.True(reader.ReadFrom(data, length));
		Assert.Equal((11u, 22u, 33u, 44u), (reader.sToken, reader.cToken, reader.sSequence, reader.cSequence));
		// Values come back per kind in written order, both 32-bit values first, even though a
		// float and two bytes were written between them.
		Assert.Equal(0xdeadbeef, reader.Read32());
		Assert.Equal(5u, reader.Read32());
		Assert.Equal(1.5f, reader.ReadF());
		Assert.Equal(1, reader.Read8());
		Assert.Equal(7, reader.Read8());
		// past the end of each stream
		Assert.Equal(0u, reader.Read32());
		Assert.Equal(0f, reader.ReadF());
		Assert.Equal(0, reader.Read8());
		var value = new OVRAgentCommon.Value2<float> { v0 = 3, v1 = 4 };
		// A failed Read still overwrites its target, setting v0 from 3 to 0.
		Assert.False(reader.Read(ref value));
		Assert.Equal(0f, value.v0);
	}

	[Fact]
	public void ReadFromRefusesABadPacket()
	{
		int length;
		var reader = new OVRAgentCommon.BinaryReader();
		var data = Packet(out length);
		Assert.False(reader.ReadFrom(data, length - 1));	// shorter than its header says
		Assert.False(reader.ReadFrom(data, 20));			// shorter than a header
		// The test takes offset 20 as the header's 32-bit count, and 513 makes the packet fail
		// even with the whole buffer offered, leaving iValueSize at 0.
		OVRAgentCommon.Set32(data, 20, 513);				// more 32-bit values than the reader holds
		Assert.False(reader.ReadFrom(data, data.Length));
		Assert.Equal(0, reader.iValueSize);
		data = Packet(out length);
		// Changing only the first byte is enough for the packet to be refused.
		data[0] = (byte)'X';
		Assert.False(reader.ReadFrom(data, length));
	}

	[Fact]
	public void SequencesWrapAndSkipZero()
	{
		Assert.True(OVRAgentCommon.CheckSequence(0, 7));
		Assert.False(OVRAgentCommon.CheckSequence(7, 7));
		Assert.True(OVRAgentCommon.CheckSequence(7, 8));
		Assert.False(OVRAgentCommon.CheckSequence(8, 7));
		// 0xfffffffe to 1 counts as forward across the wrap, while the reverse does not.
		Assert.True(OVRAgentCommon.CheckSequence(0xfffffffe, 1));
		Assert.False(OVRAgentCommon.CheckSequence(1, 0xfffffffe));
		uint sequence = 0xffffffff;
		// Adding one to 0xffffffff skips 0 and lands on 1.
		OVRAgentCommon.AddSequence(ref sequence);
		Assert.Equal(1u, sequence);
	}
}
