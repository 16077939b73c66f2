/*
 * Checks that P_AddXmlElement appends one Element per model, and that P_SetDefaultXmlData cuts the
 * file back to its first two elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using P_12598Login.AppCode;
using Xunit;

namespace P_12598Login.Tests
{
    public class P_XmlDoTests
    {
        [Fact]
        public void AddWritesFieldsAndSetDefaultKeepsFirstTwo()
        {
            SiteFixture.P_ResetXml();
            for (int i = 1; i <= 3; i++)
            {
                P_XmlDo.P_AddXmlElement(new P_XmlModel { BuyerName = "买家" + i, Title = "标题" + i, Remark = "备注", TheID = 500 + i,
                    Flag = i, TheDateTime = new DateTime(2026, 12, 13), Money = 9.5m * i });
            }
            XElement[] myElements = XDocument.Load(P_XmlDo.P_XmlPath).Root.Elements("Element").ToArray();
            // IDs are given as 0, 1, 2 in the order the models were added. Flag goes into an
            // attribute and the other fields go into child elements.
            Assert.Equal(new[] { "0", "1", "2" }, myElements.Select(e => (string)e.Attribute("id")));
            Assert.Equal("3", (string)myElements[2].Attribute("Flag"));
            Assert.Equal("503", (string)myElements[2].Element("TheID"));
            Assert.Equal("买家3", (string)myElements[2].Element("BuyerName"));
            Assert.Equal("标题3", (string)myElements[2].Element("Title"));
            // 9.5m × 3 is 28.5 and is written as 28.5.
            Assert.Equal("28.5", (string)myElements[2].Element("Money"));

            P_XmlDo.P_SetDefaultXmlData();
            Assert.Equal(new[] { "买家1", "买家2" }, XDocument.Load(P_XmlDo.P_XmlPath).Root.Elements("Element").Select(e => (string)e.Element("BuyerName")));
        }
    }
}
