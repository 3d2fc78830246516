/*
 * Event source codes stored as bytes. Values 0 to 16 run in sequence, then BEACON is 254 and LBS
 * is 255, so 17 to 253 match no member.
 */
namespace MagnuM
{
    public enum EFSource : byte
    {
        UNKNOWN = 0,
        SUDDENSTOP = 1,
        STOPACC = 2,
        TIMESTOPACC = 3,
        SLOW = 4,
        TIMEMOVE = 5,
        START = 6,
        TIMESTOP = 7,
        ANGLE = 8,
        DELTALAT = 9,
        DELTALONG = 10,
        DELTA = 11,
        DU = 12,
        UMAX = 13,
        SUDDENSTART = 14,
        SUDDENPOS = 15,
        TIMEINIT = 16,
        BEACON = 254,
        LBS = 255
    }
}
