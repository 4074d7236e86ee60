/*
 * How the packing job writes a disc's files.
 */
using System.ComponentModel;

namespace ArchiveMaster.Enums;

public enum PackingType
{
    [Description("复制")] Copy,
    [Description("硬链接")] HardLink,
}
