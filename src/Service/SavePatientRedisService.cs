/*
 * Writes each patient to Redis database 1 as a protobuf-serialized value, keyed by the enum name
 * followed by the patient's id. On first use, the Redis property creates a localhost client unless
 * one was assigned.
 */
using EHR.CoreShared;
using System;
using System.Collections.Generic;

namespace EHRCache.Service
{
    public class SavePatientRedisService
    {
        private RedisHighPerformance redis;

        public virtual RedisHighPerformance Redis
        {
            get
            {
                return redis ?? (redis = RedisClientHelper());
            }
            set
            {
                redis = value;
            }
        }

        public virtual void SavePatient(DbEnum key, List<IPatientDTO> patients)
        {
            try
            {
                foreach (var patient in patients)
                {
                    // For example, a key named X and an Id of 7 give the Redis key X7; each Set
                    // opens and closes its own connection.
                    Redis.Set(1, key.ToString() + patient.Id, patient);
                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        private RedisHighPerformance RedisClientHelper()
        {
            return new RedisHighPerformance("localhost");
        }
    }
}
