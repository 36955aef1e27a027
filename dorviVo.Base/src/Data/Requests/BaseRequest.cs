using Communicator.Request;
using Communicator.Response;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Basisklasse aller Requests an den Server.
    /// </summary>
    /// Die Implementierung der <see cref="IRequestFunctions"/> wird über den IoC- Container bezogen.
    public abstract class BaseRequest : IRequestDecorator
    {
        public abstract IResponse ProcessRequest();

        protected IRequestFunctions RequestFunctions { get; }

        protected BaseRequest()
        {
            RequestFunctions = SimpleIoc.Default.GetInstance<IRequestFunctions>();
        }
    }
}
