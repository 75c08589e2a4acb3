/*
 * Reads a cached patient list from Redis database 1, stored under the enum name of the key. The
 * Redis property creates a localhost client on first use unless one was assigned earlier. The call
 * blocks until the background read finishes.
 */
using EHR.CoreShared;
using System;
using System.Collections.Generic;

namespace EHRCache.Service
{
    public class GetPatientRedisService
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

        public virtual List<PatientDTO> Patients { get; set; }

        public virtual List<PatientDTO> GetPatientByKey(DbEnum key)
        {
            try
            {
                // Result blocks, and a failure inside the task arrives wrapped in an
                // AggregateException.
                Patients = Redis.GetTask<List<PatientDTO>>(1,key.ToString()).Result;
            }
            catch (Exception)
            {

                throw;
            }
            return Patients;
        }

        private RedisHighPerformance RedisClientHelper()
        {
            return new RedisHighPerformance("localhost");
        }
    }
}
