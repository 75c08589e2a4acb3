/*
 * Checks the patient services end to end against live memcached and Redis. The memcached services
 * save and read whole lists under the enum's name, while the Redis save service spreads a list
 * over one key per patient in database 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EHR.CoreShared;
using EHRCache.Service;
using Xunit;

namespace EHRCache.Tests
{
    public class PatientServiceTests
    {
        private static readonly List<IPatientDTO> Patients = new List<IPatientDTO> { new PatientDTO { Id = 1 }, new PatientDTO { Id = 2 } };

        /// <summary>
        /// Flushes memcached so lists saved by earlier tests don't show through.
        /// </summary>
        private static void CleanMemcached() =>
            new Memcached("127.0.0.1:11211", TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)).CleanCache();

        [Fact]
        public void PatientListIsSavedToAndReadFromMemcached()
        {
            CleanMemcached();
            new SavePatientService().SavePatient(DbEnum.Clinic, Patients);
            Assert.Equal(new[] { 1, 2 }, new GetPatientService().GetPatientByKey(DbEnum.Clinic).Select(patient => patient.Id));
            // Saving again under the same key replaces the list.
            new SavePatientService().SavePatient(DbEnum.Clinic, new List<IPatientDTO> { new PatientDTO { Id = 3 } });
            Assert.Equal(new[] { 3 }, new GetPatientService().GetPatientByKey(DbEnum.Clinic).Select(patient => patient.Id));
        }

        [Fact]
        public void GetPatientServiceGivesNullForAKeyNeverSaved()
        {
            CleanMemcached();
            // A key never saved gives null, not an empty list.
            Assert.Null(new GetPatientService().GetPatientByKey(DbEnum.Clinic));
        }

        [Fact]
        public void SavePatientRedisServiceStoresEachPatientUnderItsOwnKey()
        {
            new RedisClient().CleanCacheFrom(1);
            new SavePatientRedisService().SavePatient(DbEnum.Clinic, Patients);
            var redis = new RedisHighPerformance("localhost");
            // Each key is the enum's name followed by the patient's Id, so Clinic with Id 1
            // becomes Clinic1.
            Assert.Equal(1, redis.Get<PatientDTO>("Clinic1", 1).Id);
            Assert.Equal(2, redis.Get<PatientDTO>("Clinic2", 1).Id);
        }

        [Fact]
        public void GetPatientRedisServiceReadsAListFromDatabaseOne()
        {
            new RedisClient().CleanCacheFrom(1);
            Assert.Null(new GetPatientRedisService().GetPatientByKey(DbEnum.Hospital));
            // Written as a List<PatientDTO> under Hospital in database 1, the same shape
            // Program.cs writes.
            new RedisHighPerformance("localhost").Set(1, DbEnum.Hospital.ToString(), Patients.Cast<PatientDTO>().ToList());
            Assert.Equal(new[] { 1, 2 }, new GetPatientRedisService().GetPatientByKey(DbEnum.Hospital).Select(patient => patient.Id));
        }
    }
}
