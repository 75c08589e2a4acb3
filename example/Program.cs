// Saves a patient list to memcached and to Redis database 1, reads each back and prints its ids.
using System;
using System.Collections.Generic;
using System.Linq;
using EHR.CoreShared;
using EHRCache;
using EHRCache.Service;

var patients = new List<PatientDTO> { new PatientDTO { Id = 1 }, new PatientDTO { Id = 2 } };

new SavePatientService().SavePatient(DbEnum.Hospital, patients.ToList<IPatientDTO>());
var fromMemcached = new GetPatientService().GetPatientByKey(DbEnum.Hospital);
Console.WriteLine("memcached: " + string.Join(", ", fromMemcached.Select(patient => patient.Id)));

new RedisHighPerformance("localhost").Set(1, DbEnum.Hospital.ToString(), patients);
var fromRedis = new GetPatientRedisService().GetPatientByKey(DbEnum.Hospital);
Console.WriteLine("redis: " + string.Join(", ", fromRedis.Select(patient => patient.Id)));
