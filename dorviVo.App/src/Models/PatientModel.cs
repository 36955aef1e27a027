/*
 * Gives the app patient create, list, update and delete through RequestWrapper. Each request
 * carries the session key of the AuthenticationModel registered in SimpleIoc, which is null when
 * nobody is logged in, because of the null-conditional access. Server response codes are turned
 * into result enums or a bool instead of exceptions, and unknown codes are traced and treated as
 * errors. Successful create and update raise PatientsChanged with the patient, and a successful
 * delete raises it with null. ProbeUpdateAsync reports the same results as UpdateAsync without
 * raising the event. GetAsync returns null on any failure, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Communicator.Response;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data.Requests;
using dorviVo.Base.Data.Responses;
using dorviVo.Base.FileOperator;
using dorviVo.Data;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.App.Models
{
    public class PatientModel : BaseModel
    {
        /// <summary>
        /// SsnAlreadyExists is returned only for the PatientAlreadyExists code. Missing data and
        /// unknown codes both become OtherError.
        /// </summary>
        public enum CreateResultEnum
        {
            Success,
            SsnAlreadyExists,
            OtherError
        }

        public enum UpdateResultEnum
        {
            Success,
            SsnAlreadyExists,
            OtherError
        }

        /// <summary>
        /// Listeners receive the patient that was created or updated, or null after a delete.
        /// </summary>
        public event Action<PatientBO> PatientsChanged;

        public async Task<CreateResultEnum> CreateAsync(PatientBO patient)
        {
            // If nobody is logged in, the session key is null and the request is still sent. The
            // server's response code decides the result.
            var response = await RequestWrapper
                .RunCommandAsync(new CreatePatientRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, patient))
                .ConfigureAwait(false);

            var retval = CreateResultEnum.Success;

            if (response.State.Code == (int) CreatePatientResponse.ResponseState.NoError)
            {
                PatientsChanged?.Invoke(patient);
            }
            else
            {
                // The int code is cast to the enum, so a code outside the listed cases falls to
                // the default branch and is traced.
                switch ((CreatePatientResponse.ResponseState) response.State.Code)
                {
                    // Missing data maps to the same OtherError as an unknown code, but without a
                    // trace line.
                    case CreatePatientResponse.ResponseState.PatientDataMissing:
                        retval = CreateResultEnum.OtherError;
                        break;

                    case CreatePatientResponse.ResponseState.PatientAlreadyExists:
                        retval = CreateResultEnum.SsnAlreadyExists;
                        break;

                    default:
                        System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                        retval = CreateResultEnum.OtherError;
                        break;
                }
            }

            return retval;
        }

        public async Task<List<PatientBO>> GetAsync()
        {
            var response = await RequestWrapper
                .RunCommandAsync(new GetPatientsRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey))
                .ConfigureAwait(false);

            // A null return, not an empty list, tells the caller that the request failed.
            if (response.State.Code != (int) GetPatientsResponse.ResponseState.NoError)
            {
                switch ((GetPatientsResponse.ResponseState) response.State.Code)
                {
                    // Expected failures return null without tracing. Only unknown codes are
                    // logged.
                    case GetPatientsResponse.ResponseState.DatabaseError:
                    case GetPatientsResponse.ResponseState.InvalidSessionKey:
                        break;

                    default:
                        System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                        break;
                }

                return null;
            }

            // A NoError response is cast to GetPatientsResponse to read the list.
            return ((GetPatientsResponse) response).Patients;
        }

        public async Task<UpdateResultEnum> ProbeUpdateAsync(PatientBO patient)
        {
            var response = await RequestWrapper
                .RunCommandAsync(new ProbeUpdatePatientRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, patient))
                .ConfigureAwait(false);

            var retval = UpdateResultEnum.Success;

            // The mapping matches UpdateAsync, but no event is raised, so a successful probe
            // changes nothing for listeners.
            if (response.State.Code != (int) UpdatePatientResponse.ResponseState.NoError)
            {
                switch ((UpdatePatientResponse.ResponseState) response.State.Code)
                {
                    case UpdatePatientResponse.ResponseState.PatientNotFound:
                        retval = UpdateResultEnum.OtherError;
                        break;

                    case UpdatePatientResponse.ResponseState.SsnAlreadyExists:
                        retval = UpdateResultEnum.SsnAlreadyExists;
                        break;

                    default:
                        System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                        retval = UpdateResultEnum.OtherError;
                        break;
                }
            }

            return retval;
        }

        public async Task<UpdateResultEnum> UpdateAsync(PatientBO patient)
        {
            var response = await RequestWrapper
                .RunCommandAsync(new UpdatePatientRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, patient))
                .ConfigureAwait(false);

            var retval = UpdateResultEnum.Success;

            // Listeners are notified only on NoError. Failed updates only set the result.
            if (response.State.Code == (int) UpdatePatientResponse.ResponseState.NoError)
            {
                PatientsChanged?.Invoke(patient);
            }
            else
            {
                switch ((UpdatePatientResponse.ResponseState) response.State.Code)
                {
                    case UpdatePatientResponse.ResponseState.PatientNotFound:
                        retval = UpdateResultEnum.OtherError;
                        break;

                    case UpdatePatientResponse.ResponseState.SsnAlreadyExists:
                        retval = UpdateResultEnum.SsnAlreadyExists;
                        break;

                    default:
                        System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                        retval = UpdateResultEnum.OtherError;
                        break;
                }
            }

            return retval;
        }

        /// <summary>
        /// The response is read with the UpdatePatientResponse states, and the mapped result is
        /// reduced to a bool. It is true only when the code equals NoError.
        /// </summary>
        public async Task<bool> DeleteAsync(PatientBO patient)
        {
            var response = await RequestWrapper
                .RunCommandAsync(new DeletePatientRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, patient))
                .ConfigureAwait(false);

            var result = UpdateResultEnum.Success;

            if (response.State.Code != (int) UpdatePatientResponse.ResponseState.NoError)
            {
                switch ((UpdatePatientResponse.ResponseState) response.State.Code)
                {
                    case UpdatePatientResponse.ResponseState.PatientNotFound:
                        result = UpdateResultEnum.OtherError;
                        break;

                    case UpdatePatientResponse.ResponseState.SsnAlreadyExists:
                        result = UpdateResultEnum.SsnAlreadyExists;
                        break;

                    default:
                        System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                        result = UpdateResultEnum.OtherError;
                        break;
                }
            }
            else
            {
                // The local files are deleted only after the server confirms. If that deletion
                // throws, the exception propagates and PatientsChanged is not raised, although the
                // server delete succeeded.
                await SimpleIoc.Default.GetInstance<IFileOperator>().DeleteAsync(patient).ConfigureAwait(false);
                // A null argument tells listeners that a patient was removed rather than changed.
                PatientsChanged?.Invoke(null);
            }

            return result == UpdateResultEnum.Success;
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Holds no resources, so shutdown completes at once.
        /// </summary>
        public override Task ShutDownAsync()
        {
            return Task.FromResult<object>(null);
        }
    }
}
