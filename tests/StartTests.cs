/*
 * Checks what starting the plugin sets up: the ticks saved in the settings file, the refusal of a
 * settings file that has no csv element, and how InitData builds the store list for chain and
 * non-chain nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Integration.CSV;
using BrarovoExport.Core;
using Example;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartTicksTheSavedDocumentTypeAndStore()
        {
            // The data is empty, so only the ticks from the settings attributes matter here.
            var host = new Host(TestData.NewFolder(), "ExDocumentTypes='2' Stores='" + TestData.Bar + "'", "");
            var settings = (CsvIntegrationSettings)host.Plugin.Settings;

            // Every type from the dictionary is listed in its key order, whether it is ticked or
            // not.
            Assert.Equal(Csv1CDictionary.DocTypeToHeader.Keys.Select(t => t.Id), settings.ExDocumentTypes.Select(t => t.Id));
            Assert.Equal(new[] { 2 }, settings.ExDocumentTypes.Where(t => t.Checked).Select(t => t.Id));
            Assert.Equal(new[] { "Бар" }, settings.Stores.Where(s => s.Checked).Select(s => s.Name));
        }

        [Fact]
        public void StartWithoutCsvNodeFails()
        {
            var folder = TestData.NewFolder();
            var settingsFile = TestData.WriteSettings(folder, "");
            // WriteSettings only supplies the path; the file is then overwritten so that it has no
            // csv element.
            System.IO.File.WriteAllText(settingsFile, "<settings />");

            Assert.Throws<BrarovoException>(() => Program.CreatePlugin().Start(1, settingsFile, TestData.WriteData(folder, "")));
        }

        /// <summary>
        /// A chain node lists every store under its departments; another node only the stores of
        /// its own department, with no grouping nodes.
        /// </summary>
        [Theory]
        [InlineData(true, "Ресторан, Сеть, Основной склад, Бар, Кафе, Кухня")]
        [InlineData(false, "Основной склад, Бар")]
        public void InitDataListsStoresByNode(Boolean chain, String expected)
        {
            var chainDepartment = new DepartmentEntity { Id = TestData.Chain, Name = "Сеть" };
            var restaurant = new DepartmentEntity { Id = TestData.Restaurant, Name = "Ресторан", Parent = chainDepartment };
            var cafe = new DepartmentEntity { Id = Guid.NewGuid(), Name = "Кафе", Parent = chainDepartment };
            var stores = new List<Store>
            {
                new Store { Id = TestData.MainStore, Name = new LocalizedName { Local = "Основной склад" }, DepartmentEntity = restaurant },
                new Store { Id = TestData.Bar, Name = new LocalizedName { Local = "Бар" }, DepartmentEntity = restaurant },
                new Store { Id = TestData.Kitchen, Name = new LocalizedName { Local = "Кухня" }, DepartmentEntity = cafe }
            };
            var settings = new CsvIntegrationSettings();
            settings.Load("<settings><csv Stores='" + TestData.Bar + "' /></settings>");

            // No document types are needed here; the node's RmsDepartment is the restaurant, the
            // only department the non-chain case lists.
            settings.InitData(new List<ExternalDocumentType>(), stores, new ServerInstance { CurrentNode = new ServerNode { Chain = chain, RmsDepartment = restaurant } });

            Assert.Equal(expected, String.Join(", ", settings.Stores.Select(s => s.Name)));
            // The bar, saved in the settings, stays ticked in both cases, whether or not grouping
            // nodes surround it.
            Assert.Equal(new[] { TestData.Bar }, settings.Stores.Where(s => s.Checked).Select(s => s.Id));
        }
    }
}
