/*
 * Checks the two master lookups against the seeded data. Both take a customer GUID:
 * GetAllModuleList(1001) gives the modules in Module_Id order, and GetCustomerDetails(1002) gives
 * exactly one row, whose Customer_Id of 2 differs from the GUID.
 */
using System.Linq;
using DataAccessLayer;
using Xunit;

namespace Tests
{
    public class MasterTests : PortalTest
    {
        [Fact]
        public void GetAllModuleList_returns_the_modules_of_the_customer_with_that_guid()
        {
            var modules = dl.GetAllModuleList(1001);
            Assert.Equal(new[] { "Billing", "Inventory" }, modules.Select(m => m.Module_Name));
            Assert.Equal(new[] { 1, 2 }, modules.Select(m => m.Module_Id));
        }

        [Fact]
        public void GetCustomerDetails_returns_the_customer_row()
        {
            var customer = Assert.Single(dl.GetCustomerDetails(1002));
            Assert.Equal(2, customer.Customer_Id);
            Assert.Equal("Globex Foods", customer.Customer_Name);
            Assert.Equal("it@globex.example", customer.Email);
            Assert.Equal("9000000002", customer.Mobile);
        }
    }
}
