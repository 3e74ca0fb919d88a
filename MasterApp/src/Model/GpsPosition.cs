/*
 * Holds one stored GPS fix as a SQLite row: its time, coordinates, altitude, accuracy, heading and
 * speed, keyed by an auto-incremented Id.
 */
using MasterApp.Data;
using System;
using Xamarin.Essentials;
using SQLite;

namespace MasterApp.Model
{
    public class GpsPosition
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }
}
