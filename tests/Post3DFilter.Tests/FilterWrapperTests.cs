using System;
using Xunit;
using Zentevik.RennoZo.Algorithms.Post3DFilter;

namespace Zentevik.RennoZo.Algorithms.Post3DFilter.Tests
{
    public class FilterWrapperTests
    {
        [Fact]
        public void TestFilterResetsFilterTypeToOne()
        {
            FilterParameter filterParameter = new FilterParameter();
            filterParameter.FilterType = 10;
            Assert.Equal(1, FilterWrapper.TestFilter(filterParameter));
            Assert.Equal(1, filterParameter.FilterType);
        }

        [Fact]
        public void Filter3DImageWithNullModelNameThrowsBeforePsf1()
        {
            FilterParameter filterParameter = new FilterParameter();
            filterParameter.FilterType = 10;
            filterParameter.ManufacturersModelName = null;
            Single[] image = new Single[filterParameter.Columns * filterParameter.Rows * filterParameter.Slices];
            Assert.Throws<NullReferenceException>(() =>
                FilterWrapper.Filter3DImage(image, image, filterParameter, IntPtr.Zero, IntPtr.Zero));
        }
    }
}
