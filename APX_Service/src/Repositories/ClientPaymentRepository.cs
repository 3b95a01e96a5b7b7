/*
 * Defines a repository class whose only member is an empty constructor.
 */
using APX_Service.DAL.Interfaces;
using APX_Service.Objects.Singletons;

namespace APX_Service.Repository
{
    public class ClientPaymentRepository
    {
        public ClientPaymentRepository()
        {

        }
    }
}
