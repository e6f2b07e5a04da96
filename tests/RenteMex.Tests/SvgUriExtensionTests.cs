using System;
using Xunit;
using ZaltaLix.Controls;

namespace RenteMex.Tests
{
    public class SvgUriExtensionTests
    {
        [Fact]
        public void ProvideValue_PointsAtTheEmbeddedImage()
        {
            // WPF registers the pack scheme; under Mono the test does it.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);

            // A name without a folder is looked for in 20x16, matched by its ending whatever its case.
            Assert.Equal("pack://application:,,,/RenteMex;component/images/20x16/notfound.svg", new SvgUriExtension("/NotFound.SVG").ProvideValue(null).ToString());
            // A name that no resource ends with gets the NotFound image.
            Assert.Equal("pack://application:,,,/RenteMex;component/images/20x16/NotFound.svg", new SvgUriExtension("16x16/notfound.svg").ProvideValue(null).ToString());
        }
    }
}
