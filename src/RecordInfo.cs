using System;

// A shared battle record: its replay's bytes.
public class RecordInfo
{
    public DateTime date;
    public byte[] data;
    public int duration;
}
