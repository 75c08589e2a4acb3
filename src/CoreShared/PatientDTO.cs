using ProtoBuf;

namespace EHR.CoreShared
{
    /// <summary>
    /// A patient in the protobuf contract that RedisClient and RedisHighPerformance store.
    /// </summary>
    [ProtoContract]
    public class PatientDTO : IPatientDTO
    {
        [ProtoMember(1)]
        public int Id { get; set; }
    }
}
