/*
 * Loads the parameter table the tests share and checks that it holds the names the program looks
 * up. The tests also check that saving and loading keeps values, errors and destinations, that
 * input which is not a document throws, and that change events fire only on a change.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Xunit;

namespace WpfApplication2.Tests
{
    public class ParameterTableTests
    {
        /// <summary>
        /// Each call reads the file again, so every test gets its own parameter objects and may
        /// change them freely.
        /// </summary>
        internal static IList LoadTable()
        {
            using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "parameters.xml")))
            {
                return Parameters.LoadBinaryData(stream);
            }
        }

        internal static Parameter Find(string name)
        {
            // Names match without regard to case, and Single throws when no parameter, or more
            // than one, has the name.
            return LoadTable().Cast<Parameter>().Single(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void TableHoldsEveryNameTheCodeIndexesWithItsType()
        {
            var table = LoadTable().Cast<Parameter>().ToList();
            // Both sides are upper-cased, so the mixed-case spellings in the list still match the
            // table.
            var names = table.Select(p => p.Name.ToUpper()).ToList();
            foreach (string name in new[] { "dev", "ver", "addr", "bps", "Len", "PrtY", "Sbit", "Aply",
                                            "_port", "_bps", "_len", "_prty", "_sbit", "_addr" })
            {
                Assert.Contains(name.ToUpper(), names);
            }
            Assert.All(table, p => Assert.NotNull(p.TypeParameter));
            Assert.Equal("Aply", table.Last().Name);
            Assert.Equal(TypeToDestination.Network | TypeToDestination.Extended, Find("rS.dL").DestinationType);
        }

        [Fact]
        public void SavedDocumentOpensWithValuesErrorsAndDestinations()
        {
            var parameter = new Parameter("Prt.1", typeof(TypeChar4), "Портрет", null, TypeToDestination.Variable | TypeToDestination.Extended)
            {
                Value = "0000003F",
                Error = "Нет ответа",
                ErrorUser = "Вне диапазона"
            };
            var stream = new MemoryStream();
            Parameters.SaveAsBinaryData(stream, new[] { parameter });
            // The stream is rewound so that loading starts at the first saved byte instead of at
            // the end.
            stream.Position = 0;

            var loaded = (Parameter)Parameters.LoadBinaryData(stream)[0];

            Assert.Equal(typeof(TypeChar4), loaded.TypeParameter);
            Assert.Equal("0000003F", loaded.Value);
            Assert.Equal("Нет ответа", loaded.Error);
            Assert.Equal("Вне диапазона", loaded.ErrorUser);
            Assert.Equal(TypeToDestination.Variable | TypeToDestination.Extended, loaded.DestinationType);
        }

        [Fact]
        public void FileThatIsNoDocumentThrowsSerializationException()
        {
            // Text that is not a saved document must fail with SerializationException.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("не документ"));
            Assert.Throws<SerializationException>(() => Parameters.LoadBinaryData(stream));
        }

        [Fact]
        public void ValueAndErrorEventsFireOnlyOnChange()
        {
            var parameter = Find("Addr");
            int values = 0, errors = 0;
            parameter.ValueChanged += (s, e) => values++;
            parameter.ErrorChanged += (s, e) => errors++;

            // The second equal assignments to Value and ErrorUser raise nothing. Error and
            // ErrorUser both raise ErrorChanged, which makes two error events.
            parameter.Value = "5";
            parameter.Value = "5";
            parameter.Error = "ошибка";
            parameter.ErrorUser = "ошибка";
            parameter.ErrorUser = "ошибка";

            Assert.Equal(1, values);
            Assert.Equal(2, errors);
        }
    }
}
