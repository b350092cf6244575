/*
 * Enums for purchasing: operation and build modes, item types including all, and a test result.
 */
using UnityEngine;
using UnityEngine.UI;

using Samsung;

namespace Samsung
{
    public enum OperationMode { OPERATION_MODE_TEST_FAILURE, OPERATION_MODE_PRODUCTION, OPERATION_MODE_TEST};
    public enum ItemType { item, subscription, all};
    public enum BuildMode { Development, Production };
    public enum TestResult { Success, Failure };
}
