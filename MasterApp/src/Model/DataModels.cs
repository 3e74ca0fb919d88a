/*
 * Defines the menu entries and the sqlite-net table classes that DataStore reads and writes. A
 * PlanoEquipa owns the PlanoEquipaSM rows whose PlanoEquipaId equals its Id.
 * ServerRequest.ObjectId points at a PlanoEquipa Id.
 */
using MasterAppLib.Models;
using SQLite;
using System;
using System.Collections.Generic;
using MasterAppLib.Model;

namespace MasterApp.Model
{
    public static class MenuItems
    {
        public static List<HomeMenuItem> GetMenuItems()
        {
            return new List<HomeMenuItem>()
            {
                new HomeMenuItem {Id = MenuItemType.PlanosEquipa, Title="Sectores" },
                new HomeMenuItem {Id = MenuItemType.Preferencias, Title="Preferências" },
                new HomeMenuItem {Id = MenuItemType.Sobre, Title="Sobre" }
            };
        }
    }

    public class PlanoEquipa
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public DateTime CreationDate { get; set; }

        public bool ModoTeste { get; set; }
        public string Nome { get; set; }
        public string Credencial { get; set; }
        public bool PlanoEquipaFeito { get; set; }
        /// <summary>
        /// DeleteOldPlanosEquipa treats a value at tick 0 as never started.
        /// </summary>
        public DateTime? SNEDataUltInicio { get; set; }

        public EstadoServico SNEEstado { get; set; }

        public EstadoBooleano SNEMoradasEstado { get; set; }

        /// <summary>
        /// [Ignore] keeps this list out of the table; it is empty after a plain query until a
        /// DataStore join helper fills it.
        /// </summary>
        [Ignore]
        public List<PlanoEquipaSM> StreetMarketings { get; set; } = new List<PlanoEquipaSM>();
    }

    public class PlanoEquipaSM
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Credencial { get; set; }
        public int PlanoEquipaId { get; set; }

        public EstadoServico SMEstado { get; set; }
    }

    public class ServerRequest
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public DateTime Date { get; set; }
        public bool Finished { get; set; }
        public int ObjectId { get; set; }
        public decimal GPSLatitude { get; set; }
        public decimal GPSLongitude { get; set; }
        public string Command { get; set; }
        public string Data { get; set; }
    }
}
